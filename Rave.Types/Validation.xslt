<?xml version="1.0" encoding="utf-8"?>
<!--
  Turns type definitions (TypeDefinition and Enum elements) into the schema an object bank is
  checked against: an Objects root holding objects of the concrete types (and template
  instances). Each object takes its own fields and those of the types it inherits from, in any
  order; numbers must fit their field type and enums name one of their values (empty values are
  allowed). A composite that may repeat holds its entries under one element of its name.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:xs="http://www.w3.org/2001/XMLSchema">
  <xsl:output method="xml" indent="yes"/>

  <xsl:key name="types" match="TypeDefinition" use="@name"/>
  <xsl:key name="enums" match="Enum" use="@name"/>

  <xsl:template match="/*">
    <xs:schema elementFormDefault="qualified">
      <xs:simpleType name="empty">
        <xs:restriction base="xs:string">
          <xs:length value="0"/>
        </xs:restriction>
      </xs:simpleType>
      <xsl:call-template name="number">
        <xsl:with-param name="name">u8</xsl:with-param>
        <xsl:with-param name="base">xs:unsignedByte</xsl:with-param>
      </xsl:call-template>
      <xsl:call-template name="number">
        <xsl:with-param name="name">s8</xsl:with-param>
        <xsl:with-param name="base">xs:byte</xsl:with-param>
      </xsl:call-template>
      <xsl:call-template name="number">
        <xsl:with-param name="name">u16</xsl:with-param>
        <xsl:with-param name="base">xs:unsignedShort</xsl:with-param>
      </xsl:call-template>
      <xsl:call-template name="number">
        <xsl:with-param name="name">s16</xsl:with-param>
        <xsl:with-param name="base">xs:short</xsl:with-param>
      </xsl:call-template>
      <xsl:call-template name="number">
        <xsl:with-param name="name">u32</xsl:with-param>
        <xsl:with-param name="base">xs:unsignedInt</xsl:with-param>
      </xsl:call-template>
      <xsl:call-template name="number">
        <xsl:with-param name="name">s32</xsl:with-param>
        <xsl:with-param name="base">xs:int</xsl:with-param>
      </xsl:call-template>
      <xsl:call-template name="number">
        <xsl:with-param name="name">f16</xsl:with-param>
        <xsl:with-param name="base">xs:float</xsl:with-param>
      </xsl:call-template>
      <xsl:call-template name="number">
        <xsl:with-param name="name">f32</xsl:with-param>
        <xsl:with-param name="base">xs:float</xsl:with-param>
      </xsl:call-template>
      <xsl:for-each select="Enum">
        <xs:simpleType name="enum_{@name}">
          <xs:union memberTypes="empty">
            <xs:simpleType>
              <xs:restriction base="xs:string">
                <xsl:for-each select="Value">
                  <xs:enumeration value="{@name}"/>
                </xsl:for-each>
              </xs:restriction>
            </xs:simpleType>
          </xs:union>
        </xs:simpleType>
      </xsl:for-each>

      <xs:element name="Objects">
        <xs:complexType>
          <xs:choice minOccurs="0" maxOccurs="unbounded">
            <xs:element name="TemplateInstance">
              <xs:complexType>
                <xs:sequence>
                  <xs:any minOccurs="0" maxOccurs="unbounded" processContents="skip"/>
                </xs:sequence>
                <xs:attribute name="name" type="xs:string" use="required"/>
                <xs:attribute name="template" type="xs:string" use="required"/>
                <xs:anyAttribute processContents="skip"/>
              </xs:complexType>
            </xs:element>
            <xsl:for-each select="TypeDefinition[not(@isAbstract = 'yes')]">
              <xs:element name="{@name}">
                <xs:complexType>
                  <xs:choice minOccurs="0" maxOccurs="unbounded">
                    <xsl:call-template name="typeFields">
                      <xsl:with-param name="type" select="."/>
                    </xsl:call-template>
                  </xs:choice>
                  <xs:attribute name="name" type="xs:string" use="required"/>
                  <xs:anyAttribute processContents="skip"/>
                </xs:complexType>
              </xs:element>
            </xsl:for-each>
          </xs:choice>
        </xs:complexType>
      </xs:element>
    </xs:schema>
  </xsl:template>

  <!-- The fields of a type, then those of the types it inherits from. -->
  <xsl:template name="typeFields">
    <xsl:param name="type"/>
    <xsl:apply-templates select="$type/Field | $type/CompositeField"/>
    <xsl:if test="$type/@inheritsFrom">
      <xsl:call-template name="typeFields">
        <xsl:with-param name="type" select="key('types', $type/@inheritsFrom)"/>
      </xsl:call-template>
    </xsl:if>
  </xsl:template>

  <xsl:template match="Field">
    <xs:element name="{@name}">
      <xs:complexType>
        <xs:simpleContent>
          <xs:extension>
            <xsl:attribute name="base">
              <xsl:choose>
                <xsl:when test="@type = 'enum' and key('enums', @enum)">enum_<xsl:value-of select="@enum"/></xsl:when>
                <xsl:when test="@type = 'u8' or @type = 's8' or @type = 'u16' or @type = 's16' or @type = 'u32' or @type = 's32' or @type = 'f16' or @type = 'f32'"><xsl:value-of select="@type"/></xsl:when>
                <xsl:otherwise>xs:string</xsl:otherwise>
              </xsl:choose>
            </xsl:attribute>
            <xs:anyAttribute processContents="skip"/>
          </xs:extension>
        </xs:simpleContent>
      </xs:complexType>
    </xs:element>
  </xsl:template>

  <xsl:template match="CompositeField">
    <xsl:choose>
      <xsl:when test="@maxOccurs and @maxOccurs != '1'">
        <xs:element name="{@name}">
          <xs:complexType>
            <xs:sequence>
              <xs:element name="{@name}" minOccurs="0" maxOccurs="{@maxOccurs}">
                <xsl:call-template name="compositeType"/>
              </xs:element>
            </xs:sequence>
          </xs:complexType>
        </xs:element>
      </xsl:when>
      <xsl:otherwise>
        <xs:element name="{@name}">
          <xsl:call-template name="compositeType"/>
        </xs:element>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <xsl:template name="compositeType">
    <xs:complexType>
      <xs:choice minOccurs="0" maxOccurs="unbounded">
        <xsl:apply-templates select="Field | CompositeField"/>
      </xs:choice>
      <xs:anyAttribute processContents="skip"/>
    </xs:complexType>
  </xsl:template>

  <!-- A number type that also takes an empty value. -->
  <xsl:template name="number">
    <xsl:param name="name"/>
    <xsl:param name="base"/>
    <xs:simpleType name="{$name}">
      <xs:union memberTypes="{$base} empty"/>
    </xs:simpleType>
  </xsl:template>
</xsl:stylesheet>
