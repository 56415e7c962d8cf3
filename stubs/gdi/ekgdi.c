/*
 * ekgdi.c - stands in for the Windows metafile calls that EkRtf.cs
 * (src/EkRtfReport/EkRtf.cs) P/Invokes to write pictures (FIMG):
 *   gdi32.dll   CreateEnhMetaFile, CloseEnhMetaFile, GetEnhMetaFileBits,
 *               DeleteEnhMetaFile
 *   gdiplus.dll GdipEmfToWmfBits
 * Mono maps gdi32.dll and gdiplus.dll to libgdiplus.so.0, which has none of
 * them; EkRtf_ClassLibrary.dll.config maps both names to this library for
 * EkRtf's own P/Invokes only (System.Drawing keeps its own mapping).
 *
 * On Mono a "device context" is libgdiplus' own GpGraphics*: Graphics.GetHdc
 * hands back the graphics object itself, and Graphics.FromHdc of such a
 * handle makes a new graphics drawing on the same surface.  So:
 *   CreateEnhMetaFile  reads size and resolution of the reference graphics
 *                      and returns the graphics of a white bitmap of that
 *                      size whose pixels are held here;
 *   CloseEnhMetaFile   turns the pixels into an EMF: EMR_HEADER, one
 *                      EMR_STRETCHDIBITS with a 24-bit DIB, EMR_EOF;
 *   GetEnhMetaFileBits gives the EMF's size or copies its bytes;
 *   DeleteEnhMetaFile  frees the EMF;
 *   GdipEmfToWmfBits   gives the matching WMF: the placeable header when
 *                      the flags ask for it, the META header, the mapping
 *                      mode and window, one META_STRETCHDIB, META_EOF.
 * Only what EkRtf.cs calls is done: no description, no file name, no rect.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>

typedef struct { int32_t X, Y, Width, Height; } GpRect;
typedef int (*PCreateFromHDC)(void *, void **);
typedef int (*PGetVisibleClipBoundsI)(void *, GpRect *);
typedef int (*PGetDpi)(void *, float *);
typedef int (*PDeleteGraphics)(void *);
typedef int (*PCreateBitmapFromScan0)(int, int, int, int, void *, void **);
typedef int (*PBitmapSetResolution)(void *, float, float);
typedef int (*PGetImageGraphicsContext)(void *, void **);
typedef int (*PGraphicsClear)(void *, uint32_t);
typedef int (*PFlush)(void *, int);
typedef int (*PDisposeImage)(void *);

static struct {
    PCreateFromHDC CreateFromHDC;
    PGetVisibleClipBoundsI GetVisibleClipBoundsI;
    PGetDpi GetDpiX, GetDpiY;
    PDeleteGraphics DeleteGraphics;
    PCreateBitmapFromScan0 CreateBitmapFromScan0;
    PBitmapSetResolution BitmapSetResolution;
    PGetImageGraphicsContext GetImageGraphicsContext;
    PGraphicsClear GraphicsClear;
    PFlush Flush;
    PDisposeImage DisposeImage;
} gp;

#define PixelFormat32bppPARGB 0x000E200B
#define EMR_HEADER 1
#define EMR_EOF 14
#define EMR_STRETCHDIBITS 81
#define SRCCOPY 0x00CC0020u

/* A metafile being drawn: the bitmap and graphics behind the HDC. */
typedef struct MfDc {
    void *graphics;
    void *bitmap;
    uint8_t *pixels;
    int w, h;
    float dpix, dpiy;
    struct MfDc *next;
} MfDc;

/* An enhanced metafile handle: its bytes. */
typedef struct {
    uint32_t size;
    uint8_t bytes[];
} EnhMetaFile;

static MfDc *open_dcs;
/* Pixels of the last closed metafile: Graphics.FromHdc's graphics still
   points at them until the caller disposes it, so they go on the next call. */
static MfDc *closed_dc;

static int load_gdiplus(void)
{
    void *lib;
    if (gp.CreateFromHDC)
        return 1;
    lib = dlopen("libgdiplus.so.0", RTLD_NOW);
    if (!lib)
        return 0;
    gp.GetVisibleClipBoundsI = (PGetVisibleClipBoundsI)dlsym(lib, "GdipGetVisibleClipBoundsI");
    gp.GetDpiX = (PGetDpi)dlsym(lib, "GdipGetDpiX");
    gp.GetDpiY = (PGetDpi)dlsym(lib, "GdipGetDpiY");
    gp.DeleteGraphics = (PDeleteGraphics)dlsym(lib, "GdipDeleteGraphics");
    gp.CreateBitmapFromScan0 = (PCreateBitmapFromScan0)dlsym(lib, "GdipCreateBitmapFromScan0");
    gp.BitmapSetResolution = (PBitmapSetResolution)dlsym(lib, "GdipBitmapSetResolution");
    gp.GetImageGraphicsContext = (PGetImageGraphicsContext)dlsym(lib, "GdipGetImageGraphicsContext");
    gp.GraphicsClear = (PGraphicsClear)dlsym(lib, "GdipGraphicsClear");
    gp.Flush = (PFlush)dlsym(lib, "GdipFlush");
    gp.DisposeImage = (PDisposeImage)dlsym(lib, "GdipDisposeImage");
    gp.CreateFromHDC = (PCreateFromHDC)dlsym(lib, "GdipCreateFromHDC");
    return gp.CreateFromHDC != NULL;
}

static void free_dc(MfDc *dc)
{
    gp.DisposeImage(dc->bitmap);
    free(dc->pixels);
    free(dc);
}

static void put16(uint8_t *p, uint32_t v) { p[0] = (uint8_t)v; p[1] = (uint8_t)(v >> 8); }
static void put32(uint8_t *p, uint32_t v) { put16(p, v); put16(p + 2, v >> 16); }
static uint32_t get32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

static void put_rect(uint8_t *p, int32_t l, int32_t t, int32_t r, int32_t b)
{
    put32(p, (uint32_t)l); put32(p + 4, (uint32_t)t); put32(p + 8, (uint32_t)r); put32(p + 12, (uint32_t)b);
}

/* gdi32 CreateEnhMetaFileA(hdcRef, lpFilename, lpRect, lpDescription);
   EkRtf passes only hdcRef, the graphics of the picture. */
void *CreateEnhMetaFile(void *hdcRef, const char *lpFileName, const void *lpRect, const char *lpDescription)
{
    void *ref;
    GpRect r;
    float dx, dy;
    MfDc *dc;

    if (!hdcRef || !load_gdiplus())
        return NULL;
    if (closed_dc) {
        free_dc(closed_dc);
        closed_dc = NULL;
    }
    /* hdcRef is held by GetHdc (busy); a graphics made from it is not */
    if (gp.CreateFromHDC(hdcRef, &ref) != 0)
        return NULL;
    gp.GetVisibleClipBoundsI(ref, &r);
    gp.GetDpiX(ref, &dx);
    gp.GetDpiY(ref, &dy);
    gp.DeleteGraphics(ref);
    if (r.Width <= 0 || r.Height <= 0)
        return NULL;

    dc = calloc(1, sizeof(MfDc));
    dc->w = r.Width;
    dc->h = r.Height;
    dc->dpix = dx;
    dc->dpiy = dy;
    dc->pixels = calloc((size_t)dc->w * dc->h, 4);
    if (gp.CreateBitmapFromScan0(dc->w, dc->h, dc->w * 4, PixelFormat32bppPARGB, dc->pixels, &dc->bitmap) != 0) {
        free(dc->pixels);
        free(dc);
        return NULL;
    }
    gp.BitmapSetResolution(dc->bitmap, dx, dy);
    gp.GetImageGraphicsContext(dc->bitmap, &dc->graphics);
    gp.GraphicsClear(dc->graphics, 0xFFFFFFFFu);
    dc->next = open_dcs;
    open_dcs = dc;
    return dc->graphics;
}

/* gdi32 CloseEnhMetaFile(hdc): the drawn pixels become the metafile. */
void *CloseEnhMetaFile(void *hdc)
{
    MfDc **pp, *dc;
    EnhMetaFile *emf;
    uint32_t stride, bits, recsize, total, x100, y100;
    uint8_t *p, *rec;
    int x, y;

    for (pp = &open_dcs; *pp && (*pp)->graphics != hdc; pp = &(*pp)->next)
        ;
    if (!(dc = *pp))
        return NULL;
    *pp = dc->next;
    gp.Flush(dc->graphics, 1);

    stride = ((uint32_t)dc->w * 3 + 3) & ~3u;
    bits = stride * (uint32_t)dc->h;
    recsize = 80 + 40 + bits;
    total = 108 + recsize + 20;
    emf = calloc(1, sizeof(EnhMetaFile) + total);
    emf->size = total;
    p = emf->bytes;
    x100 = (uint32_t)lround(dc->w * 2540.0 / dc->dpix);
    y100 = (uint32_t)lround(dc->h * 2540.0 / dc->dpiy);

    /* EMR_HEADER, with the picture's graphics as the reference device */
    put32(p, EMR_HEADER);
    put32(p + 4, 108);
    put_rect(p + 8, 0, 0, dc->w - 1, dc->h - 1);               /* rclBounds, pixels */
    put_rect(p + 24, 0, 0, (int32_t)x100 - 1, (int32_t)y100 - 1); /* rclFrame, .01 mm */
    put32(p + 40, 0x464D4520);                                  /* " EMF" */
    put32(p + 44, 0x10000);
    put32(p + 48, total);
    put32(p + 52, 3);                                           /* nRecords */
    put16(p + 56, 1);                                           /* nHandles */
    put32(p + 72, (uint32_t)dc->w);                             /* szlDevice */
    put32(p + 76, (uint32_t)dc->h);
    put32(p + 80, (uint32_t)lround(x100 / 100.0));              /* szlMillimeters */
    put32(p + 84, (uint32_t)lround(y100 / 100.0));
    put32(p + 100, x100 * 10);                                  /* szlMicrometers */
    put32(p + 104, y100 * 10);

    /* EMR_STRETCHDIBITS, the whole picture at (0,0) */
    rec = p + 108;
    put32(rec, EMR_STRETCHDIBITS);
    put32(rec + 4, recsize);
    put_rect(rec + 8, 0, 0, dc->w - 1, dc->h - 1);
    /* xDest, yDest, xSrc, ySrc at 24..39 stay 0 */
    put32(rec + 40, (uint32_t)dc->w);                           /* cxSrc */
    put32(rec + 44, (uint32_t)dc->h);                           /* cySrc */
    put32(rec + 48, 80);                                        /* offBmiSrc */
    put32(rec + 52, 40);                                        /* cbBmiSrc */
    put32(rec + 56, 120);                                       /* offBitsSrc */
    put32(rec + 60, bits);                                      /* cbBitsSrc */
    put32(rec + 64, 0);                                         /* DIB_RGB_COLORS */
    put32(rec + 68, SRCCOPY);
    put32(rec + 72, (uint32_t)dc->w);                           /* cxDest */
    put32(rec + 76, (uint32_t)dc->h);                           /* cyDest */
    /* BITMAPINFOHEADER: 24 bits, bottom-up */
    put32(rec + 80, 40);
    put32(rec + 84, (uint32_t)dc->w);
    put32(rec + 88, (uint32_t)dc->h);
    put16(rec + 92, 1);
    put16(rec + 94, 24);
    put32(rec + 100, bits);
    put32(rec + 104, (uint32_t)lround(dc->dpix / 0.0254));
    put32(rec + 108, (uint32_t)lround(dc->dpiy / 0.0254));
    for (y = 0; y < dc->h; y++) {
        const uint8_t *src = dc->pixels + (size_t)(dc->h - 1 - y) * dc->w * 4;
        uint8_t *dst = rec + 120 + (size_t)y * stride;
        for (x = 0; x < dc->w; x++) {
            /* cairo ARGB32 is B,G,R,A in memory, the same order as a DIB */
            dst[x * 3] = src[x * 4];
            dst[x * 3 + 1] = src[x * 4 + 1];
            dst[x * 3 + 2] = src[x * 4 + 2];
        }
    }

    /* EMR_EOF */
    rec += recsize;
    put32(rec, EMR_EOF);
    put32(rec + 4, 20);
    put32(rec + 12, 16);
    put32(rec + 16, 20);

    gp.DeleteGraphics(dc->graphics);
    closed_dc = dc;
    return emf;
}

/* gdi32 GetEnhMetaFileBits(hemf, nSize, lpData) */
uint32_t GetEnhMetaFileBits(void *hemf, uint32_t nSize, uint8_t *lpData)
{
    EnhMetaFile *emf = hemf;
    if (!emf)
        return 0;
    if (!lpData)
        return emf->size;
    if (nSize > emf->size)
        nSize = emf->size;
    memcpy(lpData, emf->bytes, nSize);
    return nSize;
}

/* gdi32 DeleteEnhMetaFile(hemf) */
int DeleteEnhMetaFile(void *hemf)
{
    free(hemf);
    return hemf != NULL;
}

#define META_SETMAPMODE 0x0103
#define META_SETWINDOWORG 0x020B
#define META_SETWINDOWEXT 0x020C
#define META_STRETCHDIB 0x0F43
#define EmfToWmfBitsFlagsIncludePlaceable 0x02

static uint8_t *meta_rec(uint8_t *p, uint16_t func, int nparams, const int16_t *params)
{
    int i;
    put32(p, (uint32_t)(3 + nparams));
    put16(p + 4, func);
    for (i = 0; i < nparams; i++)
        put16(p + 6 + i * 2, (uint16_t)params[i]);
    return p + 6 + nparams * 2;
}

/* gdiplus GdipEmfToWmfBits(hemf, cbData16, pData16, iMapMode, eFlags):
   the WMF of a metafile made by CloseEnhMetaFile above. */
uint32_t GdipEmfToWmfBits(void *hemf, uint32_t cbData16, uint8_t *pData16, int32_t iMapMode, int32_t eFlags)
{
    EnhMetaFile *emf = hemf;
    const uint8_t *hdr, *rec = NULL, *bmi;
    uint32_t off, cbBmi, cbBits, dibsize, stretchsize, total, words, placeable;
    int32_t w, h, dpi;
    uint8_t *buf, *p;
    int16_t prm[10];
    uint16_t sum;
    int i;

    if (!emf)
        return 0;
    hdr = emf->bytes;
    for (off = get32(hdr + 4); off < emf->size; off += get32(hdr + off + 4))
        if (get32(hdr + off) == EMR_STRETCHDIBITS) {
            rec = hdr + off;
            break;
        }
    if (!rec)
        return 0;
    bmi = rec + get32(rec + 48);
    cbBmi = get32(rec + 52);
    cbBits = get32(rec + 60);
    w = (int32_t)get32(rec + 72);
    h = (int32_t)get32(rec + 76);
    dpi = (int32_t)lround(get32(bmi + 24) * 0.0254);           /* biXPelsPerMeter */

    placeable = (eFlags & EmfToWmfBitsFlagsIncludePlaceable) ? 22 : 0;
    dibsize = cbBmi + cbBits;
    stretchsize = 28 + dibsize;
    total = placeable + 18 + 8 + 10 + 10 + stretchsize + 6;
    if (!pData16)
        return total;
    if (cbData16 < total)
        return 0;

    buf = pData16;
    memset(buf, 0, total);
    p = buf;
    if (placeable) {
        put32(p, 0x9AC6CDD7);
        put16(p + 10, (uint16_t)w);                            /* BoundingBox right */
        put16(p + 12, (uint16_t)h);                            /* BoundingBox bottom */
        put16(p + 14, (uint16_t)dpi);                          /* units per inch */
        for (sum = 0, i = 0; i < 10; i++)
            sum ^= (uint16_t)(p[i * 2] | p[i * 2 + 1] << 8);
        put16(p + 20, sum);
        p += 22;
    }
    words = (total - placeable) / 2;
    put16(p, 1);                                               /* memory metafile */
    put16(p + 2, 9);
    put16(p + 4, 0x0300);
    put32(p + 6, words);
    put16(p + 10, 0);                                          /* no objects */
    put32(p + 12, stretchsize / 2);                            /* largest record */
    p += 18;
    prm[0] = (int16_t)iMapMode;
    p = meta_rec(p, META_SETMAPMODE, 1, prm);
    prm[0] = 0; prm[1] = 0;
    p = meta_rec(p, META_SETWINDOWORG, 2, prm);
    prm[0] = (int16_t)h; prm[1] = (int16_t)w;
    p = meta_rec(p, META_SETWINDOWEXT, 2, prm);
    /* META_STRETCHDIB: parameters in reverse order, then the DIB */
    put32(p, stretchsize / 2);
    put16(p + 4, META_STRETCHDIB);
    put32(p + 6, SRCCOPY);
    put16(p + 10, 0);                                          /* DIB_RGB_COLORS */
    prm[0] = (int16_t)h; prm[1] = (int16_t)w;                  /* src height, width */
    prm[2] = 0; prm[3] = 0;                                    /* ySrc, xSrc */
    prm[4] = (int16_t)h; prm[5] = (int16_t)w;                  /* dest height, width */
    prm[6] = 0; prm[7] = 0;                                    /* yDst, xDst */
    for (i = 0; i < 8; i++)
        put16(p + 12 + i * 2, (uint16_t)prm[i]);
    memcpy(p + 28, bmi, cbBmi);
    memcpy(p + 28 + cbBmi, rec + get32(rec + 56), cbBits);
    p += stretchsize;
    put32(p, 3);                                               /* META_EOF */
    return total;
}
