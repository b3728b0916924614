/* Not Windows: a mend for the host that stands in for it here, Mono's System.Drawing on Linux
   (libgdiplus 6.1 with Pango 1.50). A private font collection gives its Pango font map an empty
   Fontconfig set when the collection is made, and the map reads its fonts from that set at once,
   so a font file added afterwards (Fonts.Load) is never found: every Font made from it throws
   FontFamilyNotFound. Loaded with LD_PRELOAD, this tells the font map when a file is added. */
#define _GNU_SOURCE
#include <dlfcn.h>

static void *font_map;
static void *font_map_config;

static void *real(const char *library, const char *name)
{
    return dlsym(dlopen(library, RTLD_LAZY), name);
}

void pango_fc_font_map_set_config(void *map, void *config)
{
    ((void (*)(void *, void *))real("libpangoft2-1.0.so.0", "pango_fc_font_map_set_config"))(map, config);
    font_map = map;
    font_map_config = config;
}

int FcConfigAppFontAddFile(void *config, const unsigned char *file)
{
    int added = ((int (*)(void *, const unsigned char *))real("libfontconfig.so.1", "FcConfigAppFontAddFile"))(config, file);
    if (added && config == font_map_config)
        ((void (*)(void *))real("libpangoft2-1.0.so.0", "pango_fc_font_map_config_changed"))(font_map);
    return added;
}
