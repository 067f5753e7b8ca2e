/*
 * Stand-in for the AsmXml parser, which is 32-bit x86 assembly that cannot load here. It holds the
 * seven ax_ calls of src/NativeMethods.Imports.cs: a schema of the form
 * <schema><document name="records"><collection name="account" id="100">...</collection></document></schema>
 * compiles to element classes, and a document parses against them to a tree of elements, each an
 * id at offset 0, then its next sibling, first child and last child as 32-bit addresses. Everything
 * is allocated in chunks through the allocator given to ax_initialize.
 */
#include <stdint.h>
#include <string.h>

#define AX_ERROR_OUT_OF_MEMORY 1
#define AX_ERROR_NO_DOCUMENT 13
#define AX_ERROR_INVALID_ID 17
#define AX_ERROR_UNEXPECTED_END 21
#define AX_ERROR_TAG_MISMATCH 25
#define AX_ERROR_INVALID_ROOT 26
#define CLASS_CHUNK_SIZE 4096
#define CHUNK_HEADER 16

typedef struct {
    char *chunk; /* the newest chunk; each chunk starts with the address of the one before */
    unsigned int used, size, chunkSize;
} Arena;

/* Lives in the 40 bytes at offset 0 of the reader block. */
typedef struct {
    int errorCode;
    Arena arena;
} AXClassContext;

/* Lives from offset 40 to 136 of the reader block; the caller reads the error, line and column. */
typedef struct {
    int errorCode, line, column;
    Arena arena;
} AXParseContext;

typedef struct AXElementClass {
    int id;
    unsigned int nameLength;
    char *name;
    struct AXElementClass *firstChild, *lastChild, *nextSibling;
} AXElementClass;

typedef struct {
    int id;
    uint32_t nextSibling, firstChild, lastChild;
} AXElement;

_Static_assert(sizeof(AXClassContext) <= 40, "class context outgrows its place");
_Static_assert(sizeof(AXParseContext) <= 96, "parse context outgrows its place");

typedef struct {
    const char *start, *name, *attributes, *end; /* end: the '>' or "/>" that ends the tag */
    unsigned int nameLength;
    int closing, empty;
} Tag;

static void *(*mallocFun)(unsigned int);
static void (*freeFun)(void *);

void ax_initialize(void *malloc_function, void *free_function)
{
    mallocFun = (void *(*)(unsigned int))malloc_function;
    freeFun = (void (*)(void *))free_function;
}

static void *arena_alloc(Arena *arena, unsigned int size)
{
    size = (size + 15) & ~15u;
    if (arena->chunk == NULL || arena->used + size > arena->size) {
        unsigned int length = CHUNK_HEADER + size > arena->chunkSize ? CHUNK_HEADER + size : arena->chunkSize;
        char *chunk = mallocFun(length);
        if (chunk == NULL)
            return NULL;
        *(char **)chunk = arena->chunk;
        arena->chunk = chunk;
        arena->used = CHUNK_HEADER;
        arena->size = length;
    }
    void *block = arena->chunk + arena->used;
    arena->used += size;
    return memset(block, 0, size);
}

static void arena_release(Arena *arena)
{
    while (arena->chunk != NULL) {
        char *previous = *(char **)arena->chunk;
        freeFun(arena->chunk);
        arena->chunk = previous;
    }
}

int ax_initializeClassParser(AXClassContext *context)
{
    memset(context, 0, sizeof *context);
    context->arena.chunkSize = CLASS_CHUNK_SIZE;
    return 0;
}

int ax_releaseClassParser(AXClassContext *context)
{
    arena_release(&context->arena);
    return 0;
}

int ax_initializeParser(AXParseContext *context, unsigned int chunkSize)
{
    memset(context, 0, sizeof *context);
    context->arena.chunkSize = chunkSize;
    return 0;
}

int ax_releaseParser(AXParseContext *context)
{
    arena_release(&context->arena);
    return 0;
}

/* Reads the next element tag at *text, passing over text, comments, declarations and processing
 * instructions. Returns 0, or AX_ERROR_UNEXPECTED_END when the text ends first. */
static int read_tag(const char **text, Tag *tag)
{
    for (;;) {
        const char *p = strchr(*text, '<');
        if (p == NULL) {
            *text += strlen(*text);
            return AX_ERROR_UNEXPECTED_END;
        }
        *text = p;
        if (strncmp(p, "<!--", 4) == 0) {
            const char *end = strstr(p + 4, "-->");
            if (end == NULL)
                return AX_ERROR_UNEXPECTED_END;
            *text = end + 3;
            continue;
        }
        const char *end = p + 1;
        for (char quote = 0; *end != '\0' && (quote != 0 || *end != '>'); end++)
            if (*end == '"' || *end == '\'')
                quote = quote == 0 ? *end : quote == *end ? 0 : quote;
        if (*end == '\0')
            return AX_ERROR_UNEXPECTED_END;
        *text = end + 1;
        if (p[1] == '?' || p[1] == '!')
            continue;
        tag->start = p;
        tag->closing = p[1] == '/';
        tag->name = p + 1 + tag->closing;
        tag->nameLength = (unsigned int)strcspn(tag->name, " \t\r\n/>");
        tag->attributes = tag->name + tag->nameLength;
        tag->empty = !tag->closing && end[-1] == '/';
        tag->end = end - tag->empty;
        return 0;
    }
}

static int is_named(const Tag *tag, const char *name, unsigned int length)
{
    return tag->nameLength == length && memcmp(tag->name, name, length) == 0;
}

/* Finds the value of the named attribute of tag; returns its length, or -1 when it is missing. */
static int attribute(const Tag *tag, const char *name, const char **value)
{
    size_t length = strlen(name);
    for (const char *p = tag->attributes; p < tag->end; p++) {
        if (strncmp(p, name, length) != 0 || !strchr(" \t\r\n", p[-1]))
            continue;
        const char *q = p + length + strspn(p + length, " \t\r\n");
        if (*q != '=')
            continue;
        q += 1 + strspn(q + 1, " \t\r\n");
        const char *close = (*q == '"' || *q == '\'') ? strchr(q + 1, *q) : NULL;
        if (close == NULL || close > tag->end)
            return -1;
        *value = q + 1;
        return (int)(close - *value);
    }
    return -1;
}

/* Compiles the declarations inside the element whose open tag is open, up to its close tag. A
 * collection becomes a child class of owner, a document (directly under the schema) is stored in
 * *document; anything else is passed over with its content. Returns 0 or an error code. */
static int compile(const char **text, AXClassContext *context, const Tag *open, AXElementClass *owner,
                   AXElementClass **document)
{
    Tag tag;
    int error;
    while ((error = read_tag(text, &tag)) == 0) {
        if (tag.closing)
            return is_named(&tag, open->name, open->nameLength) ? 0 : AX_ERROR_TAG_MISMATCH;
        AXElementClass *made = NULL;
        if ((owner != NULL && is_named(&tag, "collection", 10)) || (document != NULL && is_named(&tag, "document", 8))) {
            const char *name = "", *id;
            int nameLength = attribute(&tag, "name", &name), idLength = attribute(&tag, "id", &id);
            nameLength = nameLength < 0 ? 0 : nameLength;
            made = arena_alloc(&context->arena, sizeof *made);
            if (made == NULL || (made->name = arena_alloc(&context->arena, (unsigned int)nameLength + 1)) == NULL)
                return AX_ERROR_OUT_OF_MEMORY;
            memcpy(made->name, name, (size_t)nameLength);
            made->nameLength = (unsigned int)nameLength;
            if (idLength == 0)
                return AX_ERROR_INVALID_ID;
            for (int i = 0; i < idLength; i++) {
                if (id[i] < '0' || id[i] > '9')
                    return AX_ERROR_INVALID_ID;
                made->id = made->id * 10 + (id[i] - '0');
            }
            if (owner == NULL)
                *document = made;
            else if (owner->lastChild == NULL)
                owner->firstChild = owner->lastChild = made;
            else
                owner->lastChild = owner->lastChild->nextSibling = made;
        }
        if (!tag.empty && (error = compile(text, context, &tag, made, NULL)) != 0)
            return error;
    }
    return error;
}

AXElementClass *ax_classFromString(const char *text, AXClassContext *context)
{
    AXElementClass *document = NULL;
    Tag root;
    int error = read_tag(&text, &root);
    if (error == 0 && !root.empty)
        error = compile(&text, context, &root, NULL, is_named(&root, "schema", 6) ? &document : NULL);
    if (error == 0 && document == NULL)
        error = AX_ERROR_NO_DOCUMENT;
    context->errorCode = error;
    return error == 0 ? document : NULL;
}

static AXElement *new_element(AXParseContext *context, const AXElementClass *elementClass, AXElement *parent)
{
    AXElement *element = arena_alloc(&context->arena, sizeof *element);
    if (element == NULL)
        return NULL;
    element->id = elementClass->id;
    if (parent != NULL) {
        if (parent->lastChild == 0)
            parent->firstChild = (uint32_t)(uintptr_t)element;
        else
            ((AXElement *)(uintptr_t)parent->lastChild)->nextSibling = (uint32_t)(uintptr_t)element;
        parent->lastChild = (uint32_t)(uintptr_t)element;
    }
    return element;
}

/* Parses the content of the element whose open tag is open, up to its close tag. A child named by a
 * collection of elementClass is added to element; any other is passed over with its content. */
static int parse(const char **text, AXParseContext *context, const Tag *open, const AXElementClass *elementClass,
                 AXElement *element, const char **at)
{
    Tag tag;
    int error;
    while ((error = read_tag(text, &tag)) == 0) {
        *at = tag.start;
        if (tag.closing)
            return is_named(&tag, open->name, open->nameLength) ? 0 : AX_ERROR_TAG_MISMATCH;
        const AXElementClass *childClass = elementClass == NULL ? NULL : elementClass->firstChild;
        while (childClass != NULL && !is_named(&tag, childClass->name, childClass->nameLength))
            childClass = childClass->nextSibling;
        AXElement *child = NULL;
        if (childClass != NULL && (child = new_element(context, childClass, element)) == NULL)
            return AX_ERROR_OUT_OF_MEMORY;
        if (!tag.empty && (error = parse(text, context, &tag, childClass, child, at)) != 0)
            return error;
    }
    *at = *text;
    return error;
}

/* The last argument, strict, is not used by this stand-in. */
AXElement *ax_parse(AXParseContext *context, const char *text, const AXElementClass *documentClass, int strict)
{
    (void)strict;
    const char *start = text;
    AXElement *root = NULL;
    Tag tag;
    int error = read_tag(&text, &tag);
    const char *at = error == 0 ? tag.start : text;
    if (error == 0 && (tag.closing || !is_named(&tag, documentClass->name, documentClass->nameLength)))
        error = AX_ERROR_INVALID_ROOT;
    if (error == 0 && (root = new_element(context, documentClass, NULL)) == NULL)
        error = AX_ERROR_OUT_OF_MEMORY;
    if (error == 0 && !tag.empty)
        error = parse(&text, context, &tag, documentClass, root, &at);
    context->errorCode = error;
    context->line = 1;
    context->column = 1;
    for (const char *p = start; error != 0 && p < at; p++) {
        context->column = *p == '\n' ? 1 : context->column + 1;
        context->line += *p == '\n';
    }
    return error == 0 ? root : NULL;
}
