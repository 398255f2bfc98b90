/* Stand-in for the Windows kernel32 profile (INI file) calls that IniFunc.Ini makes:
 * GetPrivateProfileInt, GetPrivateProfileString, WritePrivateProfileString and
 * GetPrivateProfileSectionNames. Mono sends kernel32.dll to the process itself, so this library
 * is loaded with LD_PRELOAD. Paths come the Windows way, with backslashes as separators. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_LINES 4096
#define LINE_LEN 1024

static char lines[MAX_LINES][LINE_LEN];
static int line_count;

static void unix_path(const char *file, char *out, size_t size)
{
    snprintf(out, size, "%s", file);
    for (char *p = out; *p; p++)
        if (*p == '\\')
            *p = '/';
}

static char *trim(char *s)
{
    while (isspace((unsigned char)*s))
        s++;
    char *end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

static int load(const char *file)
{
    char path[4096];
    unix_path(file, path, sizeof path);
    line_count = 0;
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    while (line_count < MAX_LINES && fgets(lines[line_count], LINE_LEN, f))
        lines[line_count][strcspn(lines[line_count], "\r\n")] = '\0', line_count++;
    fclose(f);
    return 1;
}

/* The section's name when line i opens one, else NULL. */
static char *section_name(int i, char *buf)
{
    char *s = trim(strcpy(buf, lines[i]));
    char *end = strchr(s, ']');
    if (*s != '[' || !end)
        return NULL;
    *end = '\0';
    return trim(s + 1);
}

/* Index of the section's header line, or -1. */
static int find_section(const char *section)
{
    char buf[LINE_LEN];
    for (int i = 0; i < line_count; i++) {
        char *name = section_name(i, buf);
        if (name && strcasecmp(name, section) == 0)
            return i;
    }
    return -1;
}

/* Index of the key's line inside the section that starts at line start, or -1; *end gets the
 * index just after the section's last line that is not blank. */
static int find_key(int start, const char *key, int *end)
{
    char buf[LINE_LEN];
    *end = start + 1;
    for (int i = start + 1; i < line_count && !section_name(i, buf); i++) {
        char *s = trim(strcpy(buf, lines[i]));
        char *eq = strchr(s, '=');
        if (*s)
            *end = i + 1;
        if (*s == ';' || !eq)
            continue;
        *eq = '\0';
        if (strcasecmp(trim(s), key) == 0)
            return i;
    }
    return -1;
}

/* The key's trimmed value in the loaded file, or NULL when the section or key is missing. */
static const char *lookup(const char *section, const char *key, char *buf)
{
    int end;
    int start = find_section(section);
    int i = start < 0 ? -1 : find_key(start, key, &end);
    if (i < 0)
        return NULL;
    strcpy(buf, lines[i]);
    return trim(strchr(buf, '=') + 1);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    char buf[LINE_LEN];
    if (size <= 0)
        return 0;
    const char *value = load(file) ? lookup(section, key, buf) : NULL;
    if (!value)
        value = def ? def : "";
    snprintf(ret, size, "%s", value);
    return (int)strlen(ret);
}

int GetPrivateProfileInt(const char *section, const char *key, int def, const char *file)
{
    char buf[LINE_LEN];
    const char *value = load(file) ? lookup(section, key, buf) : NULL;
    return value ? (int)strtol(value, NULL, 10) : def;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value,
                               const char *file)
{
    char path[4096];
    int end;
    load(file);
    int start = find_section(section);
    if (start < 0) {
        if (line_count + 2 > MAX_LINES)
            return 0;
        start = line_count;
        snprintf(lines[line_count++], LINE_LEN, "[%s]", section);
    }
    int i = find_key(start, key, &end);
    if (i < 0) {
        if (line_count + 1 > MAX_LINES)
            return 0;
        memmove(lines[end + 1], lines[end], (size_t)(line_count - end) * LINE_LEN);
        line_count++;
        i = end;
    }
    snprintf(lines[i], LINE_LEN, "%s=%s", key, value);

    unix_path(file, path, sizeof path);
    FILE *f = fopen(path, "w");
    if (!f)
        return 0;
    for (int n = 0; n < line_count; n++)
        fprintf(f, "%s\r\n", lines[n]);
    fclose(f);
    return 1;
}

int GetPrivateProfileSectionNames(char *ret, int size, const char *file)
{
    char buf[LINE_LEN];
    int len = 0;
    if (size < 2)
        return 0;
    if (load(file))
        for (int i = 0; i < line_count; i++) {
            char *name = section_name(i, buf);
            int n = name ? (int)strlen(name) : 0;
            if (!name || len + n + 2 > size)
                continue;
            memcpy(ret + len, name, n + 1);
            len += n + 1;
        }
    ret[len] = '\0';
    return len;
}
