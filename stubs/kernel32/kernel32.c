/* Stand-in for the few kernel32 calls the plug-in and the game make: a small PE loader over mmap,
   page protection through mprotect, and the instruction cache flush. Names come as UTF-16. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/mman.h>
#include <unistd.h>

typedef struct { char path[4096]; uint8_t *base; size_t size; uint32_t *protect; } module_t;
static module_t modules[16];
static int loaded;

/* UTF-16 to UTF-8, surrogate pairs joined. */
static void utf8(const uint16_t *w, char *out, size_t cap) {
	size_t n = 0;
	for (; *w && n + 4 < cap; w++) {
		uint32_t c = *w;
		if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++w - 0xDC00);
		if (c < 0x80) out[n++] = c;
		else if (c < 0x800) { out[n++] = 0xC0 | c >> 6; out[n++] = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { out[n++] = 0xE0 | c >> 12; out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
		else { out[n++] = 0xF0 | c >> 18; out[n++] = 0x80 | (c >> 12 & 0x3F); out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
	}
	out[n] = 0;
}

static const char *file_name(const char *path) {
	const char *slash = strrchr(path, '/'), *back = strrchr(path, '\\');
	if (back > slash) slash = back;
	return slash ? slash + 1 : path;
}

/* Windows' PAGE_* values and their POSIX protections. */
static int posix(uint32_t protect) {
	switch (protect) {
	case 0x02: return PROT_READ;
	case 0x04: return PROT_READ | PROT_WRITE;
	case 0x10: return PROT_EXEC;
	case 0x20: return PROT_READ | PROT_EXEC;
	case 0x40: return PROT_READ | PROT_WRITE | PROT_EXEC;
	default: return PROT_NONE;
	}
}

static uint32_t windows(uint32_t characteristics) {
	int x = characteristics & 0x20000000, w = characteristics & 0x80000000;
	return x ? (w ? 0x40 : 0x20) : (w ? 0x04 : 0x02);
}

void *GetModuleHandleW(const uint16_t *name) {
	char n[4096];
	if (!name) return 0;
	utf8(name, n, sizeof n);
	for (int i = 0; i < loaded; i++)
		if (!strcasecmp(file_name(modules[i].path), file_name(n))) return modules[i].base;
	return 0;
}

void *LoadLibraryW(const uint16_t *path) {
	char p[4096];
	utf8(path, p, sizeof p);
	for (int i = 0; i < loaded; i++)
		if (!strcmp(modules[i].path, p)) return modules[i].base;
	FILE *f = fopen(p, "rb");
	if (!f || loaded == 16) { if (f) fclose(f); return 0; }
	fseek(f, 0, SEEK_END);
	long length = ftell(f);
	uint8_t *file = malloc(length);
	rewind(f);
	int ok = length > 0x40 && fread(file, 1, length, f) == (size_t)length;
	fclose(f);
	uint32_t pe = ok ? *(uint32_t *)(file + 0x3C) : 0;
	if (!ok || file[0] != 'M' || file[1] != 'Z' || pe + 0x108 > (uint32_t)length || memcmp(file + pe, "PE\0\0", 4)) { free(file); return 0; }
	uint16_t sections = *(uint16_t *)(file + pe + 6), optional = *(uint16_t *)(file + pe + 20);
	uint32_t image = *(uint32_t *)(file + pe + 24 + 56), headers = *(uint32_t *)(file + pe + 24 + 60);
	size_t page = sysconf(_SC_PAGESIZE), size = (image + page - 1) / page * page;
	uint8_t *base = mmap(0, size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
	if (base == MAP_FAILED) { free(file); return 0; }
	module_t *m = &modules[loaded];
	m->protect = malloc(size / page * sizeof *m->protect);
	for (size_t i = 0; i < size / page; i++) m->protect[i] = 0x02;
	memcpy(base, file, headers < (uint32_t)length ? headers : (uint32_t)length);
	uint8_t *section = file + pe + 24 + optional;
	for (int i = 0; i < sections; i++, section += 40) {
		uint32_t rva = *(uint32_t *)(section + 12), raw_size = *(uint32_t *)(section + 16), raw = *(uint32_t *)(section + 20);
		uint32_t virtual_size = *(uint32_t *)(section + 8);
		if (rva + raw_size > size || raw + raw_size > (uint32_t)length) { munmap(base, size); free(m->protect); free(file); return 0; }
		memcpy(base + rva, file + raw, raw_size);
		uint32_t end = rva + (virtual_size > raw_size ? virtual_size : raw_size);
		for (size_t pg = rva / page; pg * page < end && pg < size / page; pg++) m->protect[pg] = windows(*(uint32_t *)(section + 36));
	}
	free(file);
	for (size_t i = 0; i < size / page; i++) mprotect(base + i * page, page, posix(m->protect[i]));
	strcpy(m->path, p);
	m->base = base;
	m->size = size;
	loaded++;
	return base;
}

int VirtualProtect(void *address, size_t size, uint32_t protect, uint32_t *old) {
	size_t page = sysconf(_SC_PAGESIZE);
	for (int i = 0; i < loaded; i++) {
		module_t *m = &modules[i];
		uint8_t *a = address;
		if (a < m->base || a + size > m->base + m->size) continue;
		size_t first = (a - m->base) / page, last = (a + size - 1 - m->base) / page;
		if (mprotect(m->base + first * page, (last - first + 1) * page, posix(protect))) return 0;
		*old = m->protect[first];
		for (size_t p = first; p <= last; p++) m->protect[p] = protect;
		return 1;
	}
	return 0;
}

void *GetCurrentProcess(void) { return (void *)-1; }

int FlushInstructionCache(void *process, void *address, size_t size) {
	(void)process;
	__builtin___clear_cache((char *)address, (char *)address + size);
	return 1;
}
