<?xml version="1.0" encoding="utf-8"?>
<!-- The pending waves report (Rave.WavesXslReport): the waves waiting to be built, of one pack if one is chosen. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:param name="pack" />
  <xsl:param name="platform" />
  <xsl:template match="/PendingWaves">
    <html>
      <head><title>Pending Waves</title></head>
      <body>
        <h2>Pending Waves <xsl:value-of select="$platform" /></h2>
        <table>
          <tr><th>Pack</th><th>Bank</th><th>Wave</th><th>Operation</th></tr>
          <xsl:for-each select="Pack[not($pack) or @name = $pack]//Wave">
            <tr>
              <td><xsl:value-of select="ancestor::Pack/@name" /></td>
              <td><xsl:value-of select="ancestor::Bank/@name" /></td>
              <td><xsl:value-of select="@name" /></td>
              <td><xsl:value-of select="@operation" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
