<?xml version="1.0" encoding="utf-8"?>
<!-- The wave slots report (Rave.XslReport): each wave slot of the audio config with its load type, size and static bank. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/WaveSlots">
    <html>
      <head><title>Wave Slots</title></head>
      <body>
        <h2>Wave Slots</h2>
        <table>
          <tr><th>Slot</th><th>Load Type</th><th>Size</th><th>Static Bank</th></tr>
          <xsl:for-each select="Slot">
            <tr>
              <td><xsl:value-of select="Name" /></td>
              <td><xsl:value-of select="LoadType" /></td>
              <td><xsl:value-of select="Size/@value" /></td>
              <td><xsl:value-of select="StaticBank" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
