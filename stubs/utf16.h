/* Part of the stand-ins for kernel32 and Tolk: turns the plugin's UTF-16 strings into UTF-8 with
   glibc's iconv. The caller frees the result. */
#include <iconv.h>
#include <stdlib.h>
#include <uchar.h>

static char *Utf16ToUtf8(const char16_t *text)
{
    size_t length = 0;
    while (text[length] != 0)
        length++;

    char *in = (char *)text, *result = malloc(length * 3 + 1), *out = result;
    size_t inLeft = length * 2, outLeft = length * 3;
    iconv_t converter = iconv_open("UTF-8", "UTF-16LE");
    iconv(converter, &in, &inLeft, &out, &outLeft);
    iconv_close(converter);
    *out = 0;
    return result;
}
