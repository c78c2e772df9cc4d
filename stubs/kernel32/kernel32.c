/* Stands in for Windows' kernel32, which this machine lacks: the two profile functions that
   src/INI/INIFile.cs imports from it. The build makes it into libkernel32.so. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Where a key's line stands in the text and where its section's last entry ends; -1 where
   missing. */
struct place
{
    long key_line, key_end, value, value_end, section_end;
};

/* A backslash in the path is a directory separator, as on Windows. */
static char *unix_path(const char *path)
{
    char *copy = strdup(path);
    for (char *c = copy; *c; c++)
        if (*c == '\\')
            *c = '/';
    return copy;
}

/* The whole file, or an empty text when it can't be read. */
static char *read_file(const char *path)
{
    FILE *in = fopen(path, "rb");
    if (!in)
        return calloc(1, 1);
    fseek(in, 0, SEEK_END);
    long size = ftell(in);
    rewind(in);
    char *text = malloc(size + 1);
    size = (long)fread(text, 1, size, in);
    text[size] = 0;
    fclose(in);
    return text;
}

/* Narrows start..end to the part without spaces around it. */
static void trim(const char **start, const char **end)
{
    while (*start < *end && isspace((unsigned char)**start))
        (*start)++;
    while (*end > *start && isspace((unsigned char)(*end)[-1]))
        (*end)--;
}

/* Whether start..end, trimmed, is name, ignoring case. */
static int same(const char *start, const char *end, const char *name)
{
    trim(&start, &end);
    return (size_t)(end - start) == strlen(name) && strncasecmp(start, name, end - start) == 0;
}

static struct place find(const char *text, const char *section, const char *key)
{
    struct place at = { -1, -1, -1, -1, -1 };
    int inside = 0;
    const char *line = text;
    while (*line)
    {
        const char *end = strchr(line, '\n');
        if (!end)
            end = line + strlen(line);
        const char *next = *end ? end + 1 : end;
        const char *start = line, *stop = end;
        trim(&start, &stop);
        const char *mark = memchr(start, *start == '[' ? ']' : '=', stop - start);
        if (*start == '[')
        {
            if (inside)
                break;
            inside = mark && same(start + 1, mark, section);
            if (inside)
                at.section_end = next - text;
        }
        else if (inside && start < stop)
        {
            at.section_end = next - text;
            if (mark && same(start, mark, key))
            {
                const char *value = mark + 1;
                trim(&value, &stop);
                at.key_line = line - text;
                at.key_end = next - text;
                at.value = value - text;
                at.value_end = stop - text;
                break;
            }
        }
        line = next;
    }
    return at;
}

/* Copies the key's value, or def when the file, section or key is missing, cut to fit size with
   its terminating zero; returns the number of characters copied. */
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret,
    int size, const char *path)
{
    if (size <= 0)
        return 0;
    char *file = unix_path(path);
    char *text = read_file(file);
    struct place at = find(text, section, key);
    const char *value = def ? def : "";
    size_t length = strlen(value);
    if (at.key_line >= 0)
    {
        value = text + at.value;
        length = at.value_end - at.value;
    }
    if (length > (size_t)size - 1)
        length = size - 1;
    memcpy(ret, value, length);
    ret[length] = 0;
    free(text);
    free(file);
    return (int)length;
}

/* Replaces the key's value, or adds the key, and the section, creating the file when needed;
   returns non-zero when the file was written. */
long WritePrivateProfileString(const char *section, const char *key, const char *val,
    const char *path)
{
    char *file = unix_path(path);
    char *text = read_file(file);
    struct place at = find(text, section, key);
    FILE *out = fopen(file, "wb");
    if (out)
    {
        long keep = at.key_line >= 0 ? at.key_line
            : at.section_end >= 0 ? at.section_end : (long)strlen(text);
        fwrite(text, 1, keep, out);
        if (keep > 0 && text[keep - 1] != '\n')
            fputc('\n', out);
        if (at.section_end < 0)
            fprintf(out, "[%s]\n", section);
        fprintf(out, "%s=%s\n", key, val);
        fputs(text + (at.key_line >= 0 ? at.key_end : keep), out);
        fclose(out);
    }
    free(text);
    free(file);
    return out != NULL;
}
