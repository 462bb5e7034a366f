/*
 * Stand-in for HPDToastHelper.dll, the native helper that makes and checks the Start menu
 * shortcut HPDToast raises its toasts under. Built to libHPDToastHelper.so beside HPDToast.exe.
 * A "shortcut" here is a text file: a Target= line and an AppID= line.
 * Strings arrive as UTF-16; the returned bool is a 4-byte int.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* UTF-16 to a new UTF-8 string, which the caller frees. */
static char *to_utf8(const uint16_t *text)
{
    size_t length = 0;
    while (text[length])
        length++;
    char *result = malloc(length * 3 + 1), *out = result;
    if (!result)
        return NULL;
    for (size_t i = 0; i < length; i++) {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        if (c < 0x80) {
            *out++ = (char)c;
        } else if (c < 0x800) {
            *out++ = (char)(0xC0 | c >> 6);
            *out++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *out++ = (char)(0xE0 | c >> 12);
            *out++ = (char)(0x80 | (c >> 6 & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        } else {
            *out++ = (char)(0xF0 | c >> 18);
            *out++ = (char)(0x80 | (c >> 12 & 0x3F));
            *out++ = (char)(0x80 | (c >> 6 & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = '\0';
    return result;
}

/* Makes every folder above the file at path. */
static int make_folders(char *path)
{
    for (char *slash = strchr(path + 1, '/'); slash; slash = strchr(slash + 1, '/')) {
        *slash = '\0';
        int failed = mkdir(path, 0755) != 0 && errno != EEXIST;
        *slash = '/';
        if (failed)
            return 0;
    }
    return 1;
}

int Create(const uint16_t *path_start, const uint16_t *path_dest, const uint16_t *appID)
{
    char *path = to_utf8(path_start), *target = to_utf8(path_dest), *id = to_utf8(appID);
    int ok = 0;
    if (path && target && id && make_folders(path)) {
        FILE *file = fopen(path, "w");
        if (file) {
            ok = fprintf(file, "Target=%s\nAppID=%s\n", target, id) > 0;
            ok = fclose(file) == 0 && ok;
        }
    }
    free(path);
    free(target);
    free(id);
    return ok;
}

int Check(const uint16_t *shortcutPath, const uint16_t *appID)
{
    char *path = to_utf8(shortcutPath), *id = to_utf8(appID);
    int found = 0;
    FILE *file = path && id ? fopen(path, "r") : NULL;
    if (file) {
        char line[4096];
        while (!found && fgets(line, sizeof line, file)) {
            line[strcspn(line, "\n")] = '\0';
            found = strncmp(line, "AppID=", 6) == 0 && strcmp(line + 6, id) == 0;
        }
        fclose(file);
    }
    free(path);
    free(id);
    return found;
}
