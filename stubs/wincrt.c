/*
 * Stand-in for the pieces of the Windows C runtime and kernel32 that src/NativeMethods.Imports.cs
 * imports and that Linux lacks or gives another meaning: operator new and delete, malloc and free,
 * wcstombs with a 16-bit wchar_t, _findfirst64i32 and _findclose, and OutputDebugStringA.
 * The library comes from a 32-bit build that keeps addresses in 32-bit fields, so every block
 * handed out here lies below 2 GiB, and comes zeroed.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

#define LOW_START 0x10000000u /* 256 MiB */
#define LOW_END 0x80000000u   /* 2 GiB */
#define LOW_STEP 0x100000u    /* past a taken range, the next try is 1 MiB further on */
#define HEADER 16             /* holds the mapping's length and keeps blocks 16-byte aligned */

static uintptr_t next_hint = LOW_START;

void *crt_malloc(unsigned int size)
{
    size_t page = (size_t)sysconf(_SC_PAGESIZE);
    size_t length = ((size_t)size + HEADER + page - 1) & ~(page - 1);
    uintptr_t hint = next_hint;
    int wrapped = 0;
    for (;;) {
        if (hint + length > LOW_END) {
            if (wrapped)
                return NULL;
            wrapped = 1;
            hint = LOW_START;
        }
        void *block = mmap((void *)hint, length, PROT_READ | PROT_WRITE,
                           MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
        if (block == (void *)hint) {
            next_hint = hint + length;
            *(size_t *)block = length;
            return (char *)block + HEADER;
        }
        if (block != MAP_FAILED) /* a kernel without MAP_FIXED_NOREPLACE put it elsewhere */
            munmap(block, length);
        hint += LOW_STEP;
    }
}

void crt_free(void *p)
{
    if (p != NULL) {
        char *block = (char *)p - HEADER;
        munmap(block, *(size_t *)block);
    }
}

void *operator_new(unsigned int size) { return crt_malloc(size); }

void operator_delete(void *p) { crt_free(p); }

/* Converts UTF-16 text to UTF-8, the multibyte form of Linux file names. At most count bytes are
 * written and no terminator; with no destination it returns the number of bytes the text needs. */
unsigned int crt_wcstombs(char *dest, const uint16_t *src, unsigned int count)
{
    unsigned int written = 0;
    for (; *src != 0; src++) {
        uint32_t c = *src;
        if (c >= 0xD800 && c < 0xDC00 && src[1] >= 0xDC00 && src[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (src[1] - 0xDC00);
            src++;
        }
        unsigned char bytes[4];
        unsigned int n;
        if (c < 0x80) {
            bytes[0] = (unsigned char)c;
            n = 1;
        } else if (c < 0x800) {
            bytes[0] = (unsigned char)(0xC0 | c >> 6);
            bytes[1] = (unsigned char)(0x80 | (c & 0x3F));
            n = 2;
        } else if (c < 0x10000) {
            bytes[0] = (unsigned char)(0xE0 | c >> 12);
            bytes[1] = (unsigned char)(0x80 | (c >> 6 & 0x3F));
            bytes[2] = (unsigned char)(0x80 | (c & 0x3F));
            n = 3;
        } else {
            bytes[0] = (unsigned char)(0xF0 | c >> 18);
            bytes[1] = (unsigned char)(0x80 | (c >> 12 & 0x3F));
            bytes[2] = (unsigned char)(0x80 | (c >> 6 & 0x3F));
            bytes[3] = (unsigned char)(0x80 | (c & 0x3F));
            n = 4;
        }
        if (dest != NULL) {
            if (written + n > count)
                break;
            memcpy(dest + written, bytes, n);
        }
        written += n;
    }
    return written;
}

/* Fills the file size, offset 32 of the 296-byte _finddata64i32_t, for a plain file name. Nothing
 * calls _findnext, so the handle only has to be other than -1 and keeps no search. */
int _findfirst64i32(const char *name, unsigned char *data)
{
    struct stat st;
    if (stat(name, &st) != 0)
        return -1;
    uint32_t size = (uint32_t)st.st_size;
    memset(data, 0, 296);
    memcpy(data + 32, &size, sizeof size);
    return 1;
}

int _findclose(int handle) { return handle == -1 ? -1 : 0; }

void OutputDebugStringA(const char *text) { fputs(text, stderr); }
