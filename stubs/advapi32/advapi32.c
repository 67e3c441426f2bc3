/*
 * Stand-in for the registry functions of advapi32.dll (libadvapi32.so, loaded by Mono for
 * advapi32.dll). Keys and their default values come from the text file that the environment
 * variable ADVAPI32_REGISTRY names, one key a line, its default value after the first '=' as
 * written, quotes included, for example
 *   HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\photoshop.exe="/opt/ps/photoshop.exe"
 * Key names are compared without regard to case. Only default values (REG_SZ) are held.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_MORE_DATA 234
#define REG_SZ 1

typedef struct { uint16_t *value; uint32_t size; } RegKey;

/* UTF-16 to UTF-8, for key names. */
static void to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    for (; *in && n + 4 < size; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
        if (c < 0x80) out[n++] = c;
        else if (c < 0x800) { out[n++] = 0xC0 | c >> 6; out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | c >> 12; out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | c >> 18; out[n++] = 0x80 | (c >> 12 & 0x3F); out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
}

/* UTF-8 to UTF-16LE with its terminator, for values; the size in bytes goes to *size. */
static uint16_t *to_utf16(const char *in, uint32_t *size)
{
    uint16_t *out = malloc((strlen(in) + 1) * sizeof(uint16_t)), *p = out;
    const unsigned char *s = (const unsigned char *)in;
    while (*s) {
        uint32_t c = *s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && (*s & 0xC0) == 0x80) c = c << 6 | (*s++ & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; *p++ = 0xD800 | c >> 10; *p++ = 0xDC00 | (c & 0x3FF); }
        else *p++ = c;
    }
    *p++ = 0;
    *size = (uint32_t)((p - out) * sizeof(uint16_t));
    return out;
}

int RegOpenKeyExW(intptr_t hive, const uint16_t *subKey, uint32_t options, uint32_t sam, RegKey **result)
{
    char wanted[4096], line[8192];
    const char *hiveName;
    int status = ERROR_FILE_NOT_FOUND;
    const char *path = getenv("ADVAPI32_REGISTRY");
    FILE *file;

    switch ((uint32_t)hive) {
    case 0x80000000: hiveName = "HKEY_CLASSES_ROOT"; break;
    case 0x80000002: hiveName = "HKEY_LOCAL_MACHINE"; break;
    default: return ERROR_FILE_NOT_FOUND;
    }
    if (!path || !(file = fopen(path, "r")))
        return ERROR_FILE_NOT_FOUND;

    size_t n = (size_t)snprintf(wanted, sizeof wanted, "%s\\", hiveName);
    to_utf8(subKey, wanted + n, sizeof wanted - n);
    while (status != ERROR_SUCCESS && fgets(line, sizeof line, file)) {
        char *equals = strchr(line, '=');
        if (!equals)
            continue;
        *equals = 0;
        if (strcasecmp(line, wanted) == 0) {
            char *value = equals + 1;
            value[strcspn(value, "\r\n")] = 0;
            *result = malloc(sizeof(RegKey));
            (*result)->value = to_utf16(value, &(*result)->size);
            status = ERROR_SUCCESS;
        }
    }
    fclose(file);
    return status;
}

int RegQueryValueExW(RegKey *key, const uint16_t *valueName, uint32_t *reserved, uint32_t *type, uint8_t *data, uint32_t *dataLength)
{
    if (valueName && *valueName)
        return ERROR_FILE_NOT_FOUND;
    if (type)
        *type = REG_SZ;
    if (data && *dataLength < key->size) {
        *dataLength = key->size;
        return ERROR_MORE_DATA;
    }
    if (data)
        memcpy(data, key->value, key->size);
    *dataLength = key->size;
    return ERROR_SUCCESS;
}

int RegCloseKey(RegKey *key)
{
    free(key->value);
    free(key);
    return ERROR_SUCCESS;
}
