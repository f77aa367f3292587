<?xml version="1.0" encoding="utf-8"?>
<!--
  Checks a template bank: every template and every proxy object in it has a name, template names
  are unique in the bank, proxy names and ExposeAs names unique in their template. Writes one
  "Error: ..." line per problem and nothing else.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" encoding="us-ascii"/>

  <xsl:template match="/*">
    <xsl:text>&#10;</xsl:text>
    <xsl:for-each select="*">
      <xsl:variable name="template" select="."/>
      <xsl:if test="not(@name) or @name = ''">
        <xsl:text>Error: template without a name&#10;</xsl:text>
      </xsl:if>
      <xsl:if test="@name and preceding-sibling::*[@name = $template/@name]">
        <xsl:text>Error: duplicate template name: </xsl:text><xsl:value-of select="@name"/><xsl:text>&#10;</xsl:text>
      </xsl:if>
      <xsl:for-each select="*">
        <xsl:if test="not(@name) or @name = ''">
          <xsl:text>Error: proxy object without a name in template </xsl:text><xsl:value-of select="$template/@name"/><xsl:text>&#10;</xsl:text>
        </xsl:if>
        <xsl:if test="@name and preceding-sibling::*[@name = current()/@name]">
          <xsl:text>Error: duplicate proxy object name in template </xsl:text><xsl:value-of select="$template/@name"/><xsl:text>: </xsl:text><xsl:value-of select="@name"/><xsl:text>&#10;</xsl:text>
        </xsl:if>
      </xsl:for-each>
      <xsl:for-each select="*/*[@ExposeAs]">
        <xsl:variable name="alias" select="@ExposeAs"/>
        <xsl:if test="count($template/*/*[@ExposeAs = $alias]) &gt; 1 and generate-id(.) = generate-id($template/*/*[@ExposeAs = $alias][1])">
          <xsl:text>Error: duplicate exposed field in template </xsl:text><xsl:value-of select="$template/@name"/><xsl:text>: </xsl:text><xsl:value-of select="$alias"/><xsl:text>&#10;</xsl:text>
        </xsl:if>
      </xsl:for-each>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
