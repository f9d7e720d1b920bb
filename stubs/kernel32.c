/*
 * Stand-in for kernel32's two profile functions, for hosts without Windows.
 *
 * IniFile (src/FileStrings.cs) calls GetPrivateProfileString and WritePrivateProfileString
 * through [DllImport("kernel32", CharSet=CharSet.Unicode, SetLastError=true)]. Under Mono that
 * binds to libkernel32.so beside the calling assembly, under the W-suffixed names, with UTF-16
 * strings, and takes errno after the call as the last Win32 error. This file gives just those
 * two functions, for INI files of "[section]" and "key=value" lines in UTF-8; any other line is
 * kept as it is. Section and key names match without regard to (ASCII) case.
 * Build: gcc -shared -fPIC -o libkernel32.so kernel32.c
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;

/* The lines of an INI file, without their line ends. */
typedef struct
{
	char **lines;
	size_t count;
	int crlf;
} Ini;

/* UTF-16 to a new UTF-8 string; NULL stays NULL. */
static char *to_utf8(const wchar16 *s)
{
	size_t n = 0, o = 0;
	char *out;
	if (s == NULL)
		return NULL;
	while (s[n])
		n++;
	out = malloc(n * 3 + 1);
	for (size_t i = 0; i < n; i++)
	{
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80)
			out[o++] = (char)c;
		else if (c < 0x800)
		{
			out[o++] = (char)(0xC0 | c >> 6);
			out[o++] = (char)(0x80 | (c & 0x3F));
		}
		else if (c < 0x10000)
		{
			out[o++] = (char)(0xE0 | c >> 12);
			out[o++] = (char)(0x80 | (c >> 6 & 0x3F));
			out[o++] = (char)(0x80 | (c & 0x3F));
		}
		else
		{
			out[o++] = (char)(0xF0 | c >> 18);
			out[o++] = (char)(0x80 | (c >> 12 & 0x3F));
			out[o++] = (char)(0x80 | (c >> 6 & 0x3F));
			out[o++] = (char)(0x80 | (c & 0x3F));
		}
	}
	out[o] = 0;
	return out;
}

/* Appends n bytes of UTF-8 to out as UTF-16; a byte that is not valid UTF-8 is taken as Latin-1. */
static void append_utf16(const char *s, size_t n, wchar16 **out, size_t *len)
{
	const unsigned char *u = (const unsigned char *)s;
	*out = realloc(*out, (*len + n + 1) * sizeof(wchar16));
	for (size_t i = 0; i < n; i++)
	{
		uint32_t c = u[i];
		size_t more = c >= 0xF0 && c < 0xF8 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		size_t k;
		for (k = 1; k <= more && i + k < n && (u[i + k] & 0xC0) == 0x80; k++)
			;
		if (more > 0 && k == more + 1)
		{
			c &= 0x3F >> more;
			for (k = 1; k <= more; k++)
				c = c << 6 | (u[i + k] & 0x3F);
			i += more;
		}
		if (c >= 0x10000)
		{
			(*out)[(*len)++] = (wchar16)(0xD800 + ((c - 0x10000) >> 10));
			c = 0xDC00 + ((c - 0x10000) & 0x3FF);
		}
		(*out)[(*len)++] = (wchar16)c;
	}
}

static int is_blank(char c)
{
	return c == ' ' || c == '\t';
}

/* Trims blanks on both sides of s[0..*n), moving s forward and shortening *n. */
static const char *trim(const char *s, size_t *n)
{
	while (*n > 0 && is_blank(*s))
	{
		s++;
		(*n)--;
	}
	while (*n > 0 && is_blank(s[*n - 1]))
		(*n)--;
	return s;
}

static int same_name(const char *a, size_t n, const char *b)
{
	if (strlen(b) != n)
		return 0;
	for (size_t i = 0; i < n; i++)
	{
		char x = a[i], y = b[i];
		if (x >= 'A' && x <= 'Z')
			x += 'a' - 'A';
		if (y >= 'A' && y <= 'Z')
			y += 'a' - 'A';
		if (x != y)
			return 0;
	}
	return 1;
}

/* A "[name]" line gives its trimmed name. */
static int section_of(const char *line, const char **name, size_t *n)
{
	const char *close;
	while (is_blank(*line))
		line++;
	if (*line != '[' || (close = strchr(line, ']')) == NULL)
		return 0;
	*n = (size_t)(close - line - 1);
	*name = trim(line + 1, n);
	return 1;
}

/* A "key=value" line gives its trimmed key and value; comments starting ';' or '#' do not. */
static int key_of(const char *line, const char **key, size_t *kn, const char **value, size_t *vn)
{
	const char *eq = strchr(line, '=');
	const char *start = line;
	while (is_blank(*start))
		start++;
	if (eq == NULL || *start == ';' || *start == '#' || *start == '[')
		return 0;
	*kn = (size_t)(eq - line);
	*key = trim(line, kn);
	*vn = strlen(eq + 1);
	*value = trim(eq + 1, vn);
	return 1;
}

/* Reads the file's lines; 0 with errno set when it cannot be opened. */
static int load(const char *path, Ini *ini)
{
	FILE *f = fopen(path, "rb");
	char *text = NULL;
	size_t len = 0, got;
	char chunk[4096];
	memset(ini, 0, sizeof *ini);
	if (f == NULL)
		return 0;
	while ((got = fread(chunk, 1, sizeof chunk, f)) > 0)
	{
		text = realloc(text, len + got + 1);
		memcpy(text + len, chunk, got);
		len += got;
	}
	fclose(f);
	for (size_t start = 0; start < len;)
	{
		char *nl = memchr(text + start, '\n', len - start);
		size_t end = nl ? (size_t)(nl - text) : len, n = end - start;
		if (n > 0 && text[end - 1] == '\r')
		{
			n--;
			ini->crlf = 1;
		}
		ini->lines = realloc(ini->lines, (ini->count + 1) * sizeof(char *));
		ini->lines[ini->count] = malloc(n + 1);
		memcpy(ini->lines[ini->count], text + start, n);
		ini->lines[ini->count++][n] = 0;
		start = end + 1;
	}
	free(text);
	return 1;
}

static int save(const char *path, const Ini *ini)
{
	FILE *f = fopen(path, "wb");
	if (f == NULL)
		return 0;
	for (size_t i = 0; i < ini->count; i++)
		fprintf(f, "%s%s", ini->lines[i], ini->crlf ? "\r\n" : "\n");
	if (fclose(f) != 0)
		return 0;
	return 1;
}

static void release(Ini *ini)
{
	for (size_t i = 0; i < ini->count; i++)
		free(ini->lines[i]);
	free(ini->lines);
}

static long find_section(const Ini *ini, const char *section)
{
	const char *name;
	size_t n;
	for (size_t i = 0; i < ini->count; i++)
		if (section_of(ini->lines[i], &name, &n) && same_name(name, n, section))
			return (long)i;
	return -1;
}

/* The index of the line after the section that starts at header. */
static size_t section_end(const Ini *ini, long header)
{
	const char *name;
	size_t n, i;
	for (i = (size_t)header + 1; i < ini->count; i++)
		if (section_of(ini->lines[i], &name, &n))
			break;
	return i;
}

static long find_key(const Ini *ini, long header, const char *key)
{
	const char *k, *v;
	size_t kn, vn, end = section_end(ini, header);
	for (size_t i = (size_t)header + 1; i < end; i++)
		if (key_of(ini->lines[i], &k, &kn, &v, &vn) && same_name(k, kn, key))
			return (long)i;
	return -1;
}

static void remove_lines(Ini *ini, size_t from, size_t to)
{
	for (size_t i = from; i < to; i++)
		free(ini->lines[i]);
	memmove(ini->lines + from, ini->lines + to, (ini->count - to) * sizeof(char *));
	ini->count -= to - from;
}

static void insert_line(Ini *ini, size_t at, char *line)
{
	ini->lines = realloc(ini->lines, (ini->count + 1) * sizeof(char *));
	memmove(ini->lines + at + 1, ini->lines + at, (ini->count - at) * sizeof(char *));
	ini->lines[at] = line;
	ini->count++;
}

/*
 * With section NULL, lists the section names; with key NULL, the key names of the section: each
 * ends in a NUL, and one more NUL ends the list. Else gives the key's trimmed value, or the
 * default without trailing blanks. Returns the characters copied, less the final NUL; a list cut
 * short gives size-2, a value cut short size-1.
 */
int GetPrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *defaultValue,
	wchar16 *buffer, uint32_t size, const wchar16 *filePath)
{
	char *path = to_utf8(filePath), *sec = to_utf8(section), *k = to_utf8(key);
	wchar16 *text = NULL;
	size_t len = 0, n;
	const char *name, *value;
	Ini ini;
	int found = load(path, &ini), error = found ? 0 : errno, list = section == NULL || key == NULL;
	long header = sec ? find_section(&ini, sec) : -1;

	if (section == NULL)
	{
		for (size_t i = 0; i < ini.count; i++)
			if (section_of(ini.lines[i], &name, &n))
			{
				append_utf16(name, n, &text, &len);
				append_utf16("", 1, &text, &len);
			}
	}
	else if (key == NULL && header >= 0)
	{
		for (size_t i = (size_t)header + 1, end = section_end(&ini, header), vn; i < end; i++)
			if (key_of(ini.lines[i], &name, &n, &value, &vn))
			{
				append_utf16(name, n, &text, &len);
				append_utf16("", 1, &text, &len);
			}
	}
	else if (key != NULL)
	{
		long line = header >= 0 ? find_key(&ini, header, k) : -1;
		if (line >= 0)
		{
			size_t kn;
			key_of(ini.lines[line], &name, &kn, &value, &n);
			append_utf16(value, n, &text, &len);
		}
		else if (defaultValue != NULL)
		{
			char *d = to_utf8(defaultValue);
			n = strlen(d);
			while (n > 0 && is_blank(d[n - 1]))
				n--;
			append_utf16(d, n, &text, &len);
			free(d);
		}
	}

	int result = 0;
	if (size > 0)
	{
		if (len + 1 <= size)
		{
			if (len > 0)
				memcpy(buffer, text, len * sizeof(wchar16));
			buffer[len] = 0;
			if (list && len + 1 < size)
				buffer[len + 1] = 0;
			result = (int)len;
		}
		else
		{
			size_t keep = list ? (size >= 2 ? size - 2 : 0) : size - 1;
			memcpy(buffer, text, keep * sizeof(wchar16));
			for (size_t i = keep; i < size; i++)
				buffer[i] = 0;
			result = (int)keep;
		}
	}
	release(&ini);
	free(text);
	free(path);
	free(sec);
	free(k);
	errno = error;
	return result;
}

/*
 * Key NULL deletes the section, value NULL deletes the key; otherwise the key's value is
 * replaced, or the key is added at the end of its section, or the section at the end of the file,
 * which is created when missing. Nonzero on success; 0 with errno set when the file cannot be
 * written.
 */
int WritePrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *value,
	const wchar16 *filePath)
{
	char *path = to_utf8(filePath), *sec = to_utf8(section), *k = to_utf8(key), *v = to_utf8(value);
	Ini ini;
	int changed = 0, ok = 1;
	long header;

	if (sec == NULL)
	{
		free(path);
		free(k);
		free(v);
		errno = 0;
		return 1;
	}
	load(path, &ini);
	header = find_section(&ini, sec);
	if (k == NULL)
	{
		if (header >= 0)
		{
			remove_lines(&ini, (size_t)header, section_end(&ini, header));
			changed = 1;
		}
	}
	else if (v == NULL)
	{
		long line = header >= 0 ? find_key(&ini, header, k) : -1;
		if (line >= 0)
		{
			remove_lines(&ini, (size_t)line, (size_t)line + 1);
			changed = 1;
		}
	}
	else
	{
		char *line = malloc(strlen(k) + strlen(v) + 2);
		sprintf(line, "%s=%s", k, v);
		if (header < 0)
		{
			char *head = malloc(strlen(sec) + 3);
			sprintf(head, "[%s]", sec);
			insert_line(&ini, ini.count, head);
			insert_line(&ini, ini.count, line);
		}
		else
		{
			long at = find_key(&ini, header, k);
			if (at >= 0)
			{
				free(ini.lines[at]);
				ini.lines[at] = line;
			}
			else
			{
				size_t last = (size_t)header, end = section_end(&ini, header);
				for (size_t i = last + 1; i < end; i++)
				{
					size_t n = strlen(ini.lines[i]);
					trim(ini.lines[i], &n);
					if (n > 0)
						last = i;
				}
				insert_line(&ini, last + 1, line);
			}
		}
		changed = 1;
	}
	if (changed)
		ok = save(path, &ini);
	int error = ok ? 0 : errno;
	release(&ini);
	free(path);
	free(sec);
	free(k);
	free(v);
	errno = error;
	return ok;
}
