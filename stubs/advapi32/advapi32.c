/* Stand-in for the three advapi32 registry functions that ConfigurationUtility imports
 * (RegOpenKeyEx, RegQueryValueEx, RegCloseKey). Not Windows code: it reads Mono's registry
 * store, where Microsoft.Win32.Registry keeps one lower-cased folder per key with a values.xml
 * in each ($MONO_REGISTRY_PATH, else /etc/mono/registry). Only HKEY_LOCAL_MACHINE is served;
 * KEY_WOW64_32KEY reads the Wow6432Node branch under Software. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define HKEY_LOCAL_MACHINE 0x80000002u
#define KEY_WOW64_32KEY 0x0200
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_MORE_DATA 234
#define REG_SZ 1
#define REG_EXPAND_SZ 2
#define REG_DWORD 4
#define REG_QWORD 11

static void lower_path(char *out, const char *in)
{
    for (; *in; in++, out++)
        *out = *in == '\\' ? '/' : (char)tolower((unsigned char)*in);
    *out = 0;
}

uint32_t RegOpenKeyEx(uintptr_t hKey, const char *subKey, uint32_t options, int32_t sam, uintptr_t *result)
{
    const char *root = getenv("MONO_REGISTRY_PATH");
    char key[4096], *path;
    struct stat st;
    *result = 0;
    if (hKey != HKEY_LOCAL_MACHINE || subKey == NULL || strlen(subKey) > 2000)
        return ERROR_FILE_NOT_FOUND;
    lower_path(key, subKey);
    if ((sam & KEY_WOW64_32KEY) && strncmp(key, "software/", 9) == 0)
    {
        memmove(key + 21, key + 9, strlen(key + 9) + 1);
        memcpy(key + 9, "wow6432node/", 12);
    }
    path = malloc(strlen(root ? root : "/etc/mono/registry") + strlen(key) + 16);
    sprintf(path, "%s/LocalMachine/%s", root ? root : "/etc/mono/registry", key);
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
    {
        free(path);
        return ERROR_FILE_NOT_FOUND;
    }
    *result = (uintptr_t)path;
    return 0;
}

uint32_t RegCloseKey(uintptr_t hKey)
{
    free((void *)hKey);
    return 0;
}

/* copies the XML text [from, to) into out, resolving the five predefined entities */
static size_t unescape(char *out, const char *from, const char *to)
{
    static const char *names[] = { "&amp;", "&lt;", "&gt;", "&quot;", "&apos;" };
    static const char chars[] = "&<>\"'";
    size_t n = 0;
    while (from < to)
    {
        int i, hit = 0;
        for (i = 0; i < 5 && *from == '&'; i++)
            if (strncmp(from, names[i], strlen(names[i])) == 0)
            {
                out[n++] = chars[i];
                from += strlen(names[i]);
                hit = 1;
                break;
            }
        if (!hit)
            out[n++] = *from++;
    }
    out[n] = 0;
    return n;
}

/* finds attribute `attr` of the element starting at tag (before its '>') and unescapes it */
static int attribute(const char *tag, const char *end, const char *attr, char *out)
{
    char pattern[32];
    const char *p, *q;
    sprintf(pattern, "%s=\"", attr);
    for (p = strstr(tag, pattern); p && p < end; p = strstr(p + 1, pattern))
        if (isspace((unsigned char)p[-1]))
        {
            p += strlen(pattern);
            q = strchr(p, '"');
            unescape(out, p, q);
            return 1;
        }
    return 0;
}

int32_t RegQueryValueEx(uintptr_t hKey, const char *valueName, int32_t reserved, int32_t *type, void *data, int32_t *dataSize)
{
    char file[4200], *xml, *p;
    FILE *f;
    long length;
    int32_t rc = ERROR_FILE_NOT_FOUND;
    if (hKey == 0)
        return ERROR_FILE_NOT_FOUND;
    snprintf(file, sizeof file, "%s/values.xml", (const char *)hKey);
    if ((f = fopen(file, "rb")) == NULL)
        return ERROR_FILE_NOT_FOUND;
    fseek(f, 0, SEEK_END);
    length = ftell(f);
    fseek(f, 0, SEEK_SET);
    xml = calloc(1, length + 1);
    fread(xml, 1, length, f);
    fclose(f);
    for (p = strstr(xml, "<value"); p; p = strstr(p + 1, "<value"))
    {
        char *close = strchr(p, '>'), *text, *textEnd;
        char *name = malloc(length + 1), *kind = malloc(length + 1), *value = malloc(length + 1);
        size_t n = 0;
        int32_t wanted = 0, found = 0;
        union { int32_t d; int64_t q; } number;
        if (close && attribute(p, close, "name", name) && attribute(p, close, "type", kind)
            && strcasecmp(name, valueName ? valueName : "") == 0)
        {
            text = close + 1;
            textEnd = close[-1] == '/' ? text : strstr(text, "</value>");
            n = unescape(value, text, textEnd ? textEnd : text);
            found = 1;
            if (strcmp(kind, "string") == 0 || strcmp(kind, "expand") == 0)
            {
                *type = kind[0] == 's' ? REG_SZ : REG_EXPAND_SZ;
                wanted = (int32_t)n + 1;
            }
            else if (strcmp(kind, "int") == 0)
            {
                *type = REG_DWORD;
                number.d = (int32_t)strtol(value, NULL, 10);
                wanted = 4;
            }
            else if (strcmp(kind, "qword") == 0)
            {
                *type = REG_QWORD;
                number.q = strtoll(value, NULL, 10);
                wanted = 8;
            }
            else
                found = 0;
        }
        if (found)
        {
            if (data == NULL)
                rc = 0;
            else if (*dataSize < wanted)
                rc = ERROR_MORE_DATA;
            else
            {
                memcpy(data, *type == REG_SZ || *type == REG_EXPAND_SZ ? (void *)value : (void *)&number, wanted);
                rc = 0;
            }
            *dataSize = wanted;
        }
        free(name);
        free(kind);
        free(value);
        if (found)
            break;
    }
    free(xml);
    return rc;
}
