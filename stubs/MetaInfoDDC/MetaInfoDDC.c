/*
 * Stand-in for the maker's classification DLL MetaInfoDDC.dll, which can't be had here (mapped by <dllmap> in
 * LogReader.dll.config). GetSensitiveInfo(PATH:lp_ddc) returns what the file's lp_ddc stream holds; under
 * Mono the stream of \\HOST\SHARE\dir\f.xlsx is the sibling file /HOST/SHARE/dir/f.xlsx:lp_ddc, four lines:
 *   CONTENT TYPE                     e.g. Credit Card Number
 *   COMPLIANCE<LEP_CPS>...<LEP_CPS>  e.g. PCI DSS<LEP_CPS>GDPR<LEP_CPS>
 *   RISK LEVEL                       a number, returned in nRiskLevel
 *   MONETARY VALUE                   a number, returned in nMonVal
 * It returns "CONTENT TYPE\nCOMPLIANCE..." as a BSTR the way Mono frees it (malloc'd, 4-byte byte-length prefix,
 * UTF-16 text, freed with free(bstr - 4)); an empty BSTR and 0, 0 when the file has no stream.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static uint16_t *bstr(const char *text)
{
    size_t n = strlen(text);
    char *block = malloc(4 + 2 * n + 2);
    uint16_t *chars = (uint16_t *)(block + 4);
    *(uint32_t *)block = (uint32_t)(2 * n);
    for (size_t i = 0; i < n; i++)
        chars[i] = (unsigned char)text[i];
    chars[n] = 0;
    return chars;
}

uint16_t *GetSensitiveInfo(const uint16_t *fileName, int classificationType, int *riskLevel, int *monetaryValue)
{
    char path[4096], line[4][1024] = { "", "", "", "" }, result[2100];
    size_t n = 0;
    const uint16_t *c = fileName;
    *riskLevel = 0;
    *monetaryValue = 0;

    /* \\?\UNC\HOST\... and \\HOST\... become /HOST/... */
    if (c[0] == '\\' && c[1] == '\\' && c[2] == '?' && c[3] == '\\' && c[4] == 'U' && c[5] == 'N' && c[6] == 'C' && c[7] == '\\')
        c += 7;
    else if (c[0] == '\\' && c[1] == '\\')
        c += 1;
    for (; *c && n < sizeof path - 1; c++)
        path[n++] = *c == '\\' ? '/' : (char)*c;
    path[n] = 0;

    FILE *stream = fopen(path, "r");
    if (!stream)
        return bstr("");
    for (int i = 0; i < 4 && fgets(line[i], sizeof line[i], stream); i++)
        line[i][strcspn(line[i], "\r\n")] = 0;
    fclose(stream);

    *riskLevel = atoi(line[2]);
    *monetaryValue = atoi(line[3]);
    snprintf(result, sizeof result, "%s\n%s", line[0], line[1]);
    return bstr(result);
}
