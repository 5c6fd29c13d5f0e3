/* A stand-in for the CynoRex native SDK and for COM's CoCreateInstance, so that the interop runs
   under Mono on Linux. It is not the SDK: it captures nothing. Built as libole32.so, which Mono
   loads for "ole32.dll"; it creates an object for each CLSID on the interop's XClass types, with
   the vtable of its interface (../shared/mono-com.md), and keeps what it is given. */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERR_NO_SOURCE 1001 /* Error event: StartCapture on a capture whose config XML was never set */

enum { VCS_STOPPED = 1, VCS_STARTED, VCS_STARTING, VCS_STOPPING }; /* VideoCaptureStateEnum */
typedef int HRESULT;
typedef unsigned short WCHAR;
typedef struct { unsigned d1; unsigned short d2, d3; unsigned char d4[8]; } GUID;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_FAIL ((HRESULT)0x80004005)
#define E_UNEXPECTED ((HRESULT)0x8000FFFF)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define CLASS_E_CLASSNOTAVAILABLE ((HRESULT)0x80040111)
#define CLASS_E_NOTLICENSED ((HRESULT)0x80040112)
#define CONNECT_E_NOCONNECTION ((HRESULT)0x80040200)
#define CONNECT_E_ADVISELIMIT ((HRESULT)0x80040201)
#define CONNECT_E_CANNOTCONNECT ((HRESULT)0x80040202)
#define IID_IUnknown "00000000-0000-0000-C000-000000000046"
#define IID_IDispatch "00020400-0000-0000-C000-000000000046"
#define MAX_SINKS 16
#define CALL(p, slot, type) ((type)(*(void ***)(p))[slot]) /* a COM method by vtable slot */

static const GUID events_iid = {0x10C557EE, 0xEC68, 0x4330, {0xBF, 0x7D, 0xBD, 0x99, 0x0F, 0x85, 0xED, 0x1E}};

typedef struct { const char *name, *clsid, *iid; void **vt; } Class;
typedef struct Obj Obj;
typedef struct { void **vt; Obj *o; const char *iid; } Sub; /* the capture's connection point (container) */
struct Obj {
    void **vt;
    const Class *cls;
    int refs, state, calls; /* calls: UpdateOverlays, ShowProperties or SetImageBufferUpdated */
    WCHAR *xml;             /* config XML, NULL before any was set */
    char *name;             /* the shared image buffer's name */
    unsigned char *buf;     /* an overlay's image buffer */
    long size;
    void **items;           /* a collection's items */
    int count;
    void *sinks[MAX_SINKS];
    Sub cpc, cp;
};

static FILE *trace_file;

/* Writes the trace line for a call, when a trace file is set, and returns hr. */
static HRESULT done(Obj *o, const char *method, HRESULT hr, const char *fmt, ...)
{
    va_list ap;
    if (!trace_file) return hr;
    va_start(ap, fmt);
    fprintf(trace_file, "%s.%s: ", o->cls->name, method);
    vfprintf(trace_file, fmt, ap);
    fprintf(trace_file, hr ? " (failed 0x%08X)\n" : "\n", hr);
    fflush(trace_file);
    va_end(ap);
    return hr;
}

static int is(const GUID *g, const char *s)
{
    char b[37];
    snprintf(b, sizeof b, "%08X-%04X-%04X-%02X%02X-%02X%02X%02X%02X%02X%02X", g->d1, g->d2, g->d3,
             g->d4[0], g->d4[1], g->d4[2], g->d4[3], g->d4[4], g->d4[5], g->d4[6], g->d4[7]);
    return s && !strcasecmp(b, s);
}

/* Mono's BSTR: UTF-16 text after its byte length, allocated with malloc from 4 bytes before it. */
static unsigned blen(const WCHAR *s) { return s ? *(const unsigned *)((const char *)s - 4) : 0; }
static void bfree(WCHAR *s) { if (s) free((char *)s - 4); }
static WCHAR *bdup(const WCHAR *s)
{
    unsigned n = blen(s);
    char *p = calloc(n + 6, 1);
    *(unsigned *)p = n;
    if (n) memcpy(p + 4, s, n);
    return (WCHAR *)(p + 4);
}

static char *utf8(const WCHAR *s)
{
    unsigned n = blen(s) / 2, i, c;
    char *u = malloc(3 * n + 1), *p = u;
    for (i = 0; i < n; i++) {
        c = s[i];
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) *p++ = 0xC0 | c >> 6, *p++ = 0x80 | (c & 63);
        else *p++ = 0xE0 | c >> 12, *p++ = 0x80 | (c >> 6 & 63), *p++ = 0x80 | (c & 63);
    }
    *p = 0;
    return u;
}

static void unk_release(void *p) { CALL(p, 2, unsigned (*)(void *))(p); }

static void take(Obj *o, int i)
{
    unk_release(o->items[i]);
    memmove(o->items + i, o->items + i + 1, (--o->count - i) * sizeof *o->items);
}

static HRESULT qi(Obj *o, const GUID *iid, void **ppv)
{
    *ppv = NULL;
    if (is(iid, IID_IUnknown) || is(iid, IID_IDispatch) || is(iid, o->cls->iid)) *ppv = o;
    else if (is(iid, o->cpc.iid)) *ppv = &o->cpc;
    else return E_NOINTERFACE;
    o->refs++;
    return S_OK;
}

static unsigned addref(Obj *o) { return ++o->refs; }

static unsigned release(Obj *o)
{
    int i;
    if (--o->refs) return o->refs;
    while (o->count) take(o, o->count - 1);
    for (i = 0; i < MAX_SINKS; i++)
        if (o->sinks[i]) unk_release(o->sinks[i]);
    bfree(o->xml);
    free(o->name);
    free(o->buf);
    free(o->items);
    free(o);
    return 0;
}

static HRESULT not_implemented(void) { return E_NOTIMPL; }

static Obj *create(const Class *c);
static const Class frame_class;

/* The connection point container and the connection point share the capture's reference count. */
static HRESULT sub_qi(Sub *s, const GUID *iid, void **ppv)
{
    *ppv = NULL;
    if (!is(iid, IID_IUnknown) && !is(iid, s->iid)) return E_NOINTERFACE;
    *ppv = s;
    s->o->refs++;
    return S_OK;
}

static unsigned sub_addref(Sub *s) { return addref(s->o); }
static unsigned sub_release(Sub *s) { return release(s->o); }

static HRESULT find_connection_point(Sub *s, const GUID *iid, void **ppcp)
{
    *ppcp = NULL;
    if (memcmp(iid, &events_iid, sizeof *iid))
        return done(s->o, "FindConnectionPoint", CONNECT_E_NOCONNECTION, "not an events interface of it");
    *ppcp = &s->o->cp;
    s->o->refs++;
    return done(s->o, "FindConnectionPoint", S_OK, "_IVideoCaptureEvents");
}

static HRESULT advise(Sub *s, void *unk, unsigned *cookie)
{
    Obj *o = s->o;
    int i;
    *cookie = 0;
    for (i = 0; i < MAX_SINKS && o->sinks[i]; i++) ;
    if (i == MAX_SINKS) return done(o, "Advise", CONNECT_E_ADVISELIMIT, "%d sinks", i);
    if (CALL(unk, 0, HRESULT (*)(void *, const GUID *, void **))(unk, &events_iid, &o->sinks[i]))
        return done(o, "Advise", CONNECT_E_CANNOTCONNECT, "the sink is no _IVideoCaptureEvents");
    *cookie = i + 1;
    return done(o, "Advise", S_OK, "cookie %u", *cookie);
}

static HRESULT unadvise(Sub *s, unsigned cookie)
{
    Obj *o = s->o;
    if (cookie < 1 || cookie > MAX_SINKS || !o->sinks[cookie - 1])
        return done(o, "Unadvise", CONNECT_E_NOCONNECTION, "cookie %u", cookie);
    unk_release(o->sinks[cookie - 1]);
    o->sinks[cookie - 1] = NULL;
    return done(o, "Unadvise", S_OK, "cookie %u", cookie);
}

/* Calls each sink at slot 7 FrameReceived (arg a frame), 8 StateChanged or 9 Error (arg a number). */
static void fire(Obj *o, int slot, intptr_t arg)
{
    int i;
    for (i = 0; i < MAX_SINKS; i++)
        if (o->sinks[i]) CALL(o->sinks[i], slot, void (*)(void *, Obj *, intptr_t))(o->sinks[i], o, arg);
}

static void move(Obj *o, int through, int to)
{
    fire(o, 8, o->state = through);
    fire(o, 8, o->state = to);
}

static HRESULT start_capture(Obj *o)
{
    Obj *frame;
    if (o->state == VCS_STARTED) return done(o, "StartCapture", S_OK, "already started");
    if (!o->xml) {
        fire(o, 9, ERR_NO_SOURCE);
        return done(o, "StartCapture", S_OK, "no config XML to capture from: Error %d", ERR_NO_SOURCE);
    }
    move(o, VCS_STARTING, VCS_STARTED);
    frame = create(&frame_class);
    fire(o, 7, (intptr_t)frame);
    release(frame);
    return done(o, "StartCapture", S_OK, "started, one frame received");
}

static HRESULT stop_capture(Obj *o)
{
    if (o->state == VCS_STOPPED) return done(o, "StopCapture", S_OK, "already stopped");
    move(o, VCS_STOPPING, VCS_STOPPED);
    return done(o, "StopCapture", S_OK, "stopped");
}

static HRESULT get_config_xml(Obj *o, WCHAR **xml)
{
    *xml = bdup(o->xml);
    return done(o, "GetConfigXml", S_OK, "%u characters", blen(o->xml) / 2);
}

static HRESULT set_config_xml(Obj *o, const WCHAR *xml)
{
    bfree(o->xml);
    o->xml = bdup(xml);
    return done(o, "SetConfigXml", S_OK, "%u characters", blen(xml) / 2);
}

static HRESULT update_overlays(Obj *o) { return done(o, "UpdateOverlays", S_OK, "call %d", ++o->calls); }

static HRESULT get_current_frame(Obj *o, Obj **frame)
{
    *frame = NULL;
    if (o->state != VCS_STARTED) return done(o, "GetCurrentFrame", E_UNEXPECTED, "not started");
    *frame = create(&frame_class);
    return done(o, "GetCurrentFrame", S_OK, "a new frame");
}

static HRESULT share_image_buffer(Obj *o, const WCHAR *name)
{
    if (!blen(name)) return done(o, "ShareImageBuffer", E_INVALIDARG, "no name");
    free(o->name);
    o->name = utf8(name);
    return done(o, "ShareImageBuffer", S_OK, "shared as \"%s\"", o->name);
}

/* Mono cannot pass a System.Array to COM, so the interop's SetImageBufferRGBA never arrives here. */
static HRESULT set_image_buffer_rgba(Obj *o) { return done(o, "SetImageBufferRGBA", E_NOTIMPL, "not reachable"); }

static HRESULT alloc_image_buffer(Obj *o, int width, int height, int format)
{
    static const int half_bytes[] = {0, 2, 6, 8, 3, 6, 8}; /* twice the bytes a pixel, by PixelFormatEnum */
    if (width < 1 || height < 1 || format < 1 || format > 6)
        return done(o, "AllocImageBuffer", E_INVALIDARG, "%dx%d, format %d", width, height, format);
    free(o->buf);
    o->size = ((long)width * height * half_bytes[format] + 1) / 2;
    o->buf = calloc(o->size, 1);
    return done(o, "AllocImageBuffer", S_OK, "%dx%d, format %d: %ld bytes", width, height, format, o->size);
}

static HRESULT get_image_buffer(Obj *o, int64_t *buffer)
{
    *buffer = (intptr_t)o->buf;
    return done(o, "GetImageBuffer", o->buf ? S_OK : E_UNEXPECTED, "%ld bytes", o->size);
}

static HRESULT set_image_buffer_updated(Obj *o)
{
    return done(o, "SetImageBufferUpdated", S_OK, "%ld bytes changed, update %d", o->size, ++o->calls);
}

static HRESULT add(Obj *o, void *item)
{
    if (!item) return done(o, "Add", E_INVALIDARG, "no item");
    CALL(item, 1, unsigned (*)(void *))(item);
    o->items = realloc(o->items, (o->count + 1) * sizeof *o->items);
    o->items[o->count++] = item;
    return done(o, "Add", S_OK, "count %d", o->count);
}

static HRESULT remove_item(Obj *o, void *item)
{
    int i;
    for (i = 0; i < o->count && o->items[i] != item; i++) ;
    if (i == o->count) return done(o, "Remove", E_INVALIDARG, "not in the collection");
    take(o, i);
    return done(o, "Remove", S_OK, "item %d, count %d", i, o->count);
}

static HRESULT remove_at(Obj *o, int index)
{
    if (index < 0 || index >= o->count)
        return done(o, "RemoveAt", E_INVALIDARG, "index %d, count %d", index, o->count);
    take(o, index);
    return done(o, "RemoveAt", S_OK, "index %d, count %d", index, o->count);
}

static HRESULT clear(Obj *o)
{
    while (o->count) take(o, o->count - 1);
    return done(o, "Clear", S_OK, "count 0");
}

static HRESULT show_properties(Obj *o) { return done(o, "ShowProperties", S_OK, "no dialog here, call %d", ++o->calls); }

static HRESULT make_copy(Obj *o, Obj **copy)
{
    *copy = create(o->cls);
    if (o->xml) (*copy)->xml = bdup(o->xml);
    return done(o, "MakeCopy", S_OK, "a new device with %u characters of XML", blen(o->xml) / 2);
}

static HRESULT set_trace_file(Obj *o, const WCHAR *path)
{
    char *name = utf8(path);
    FILE *f = fopen(name, "a");
    HRESULT hr = f ? S_OK : E_FAIL;
    if (f) {
        if (trace_file) fclose(trace_file);
        trace_file = f;
    }
    done(o, "SetTraceFile", hr, "%s", name);
    free(name);
    return hr;
}

static HRESULT set_developer_license_key(Obj *o)
{
    return done(o, "SetDeveloperLicenseKey", CLASS_E_NOTLICENSED, "no key is accepted here");
}

#define UNKNOWN (void *)qi, (void *)addref, (void *)release
#define DISPATCH UNKNOWN, (void *)not_implemented, (void *)not_implemented, (void *)not_implemented, (void *)not_implemented
static void *config_vt[] = {DISPATCH, (void *)get_config_xml, (void *)set_config_xml};
static void *collection_vt[] = {DISPATCH, (void *)add, (void *)remove_item, (void *)remove_at, (void *)clear};
static void *overlay_vt[] = {DISPATCH, (void *)set_image_buffer_rgba, (void *)alloc_image_buffer,
                             (void *)get_image_buffer, (void *)set_image_buffer_updated};
static void *capture_vt[] = {DISPATCH, (void *)start_capture, (void *)stop_capture, (void *)get_config_xml,
                             (void *)set_config_xml, (void *)update_overlays, (void *)get_current_frame,
                             (void *)share_image_buffer};
static void *utils_vt[] = {DISPATCH, (void *)set_trace_file, (void *)set_developer_license_key};
static void *device_vt[] = {DISPATCH, (void *)get_config_xml, (void *)set_config_xml, (void *)show_properties,
                            (void *)make_copy};
static void *display_vt[] = {DISPATCH, (void *)update_overlays};
static void *frame_vt[] = {DISPATCH};
static void *container_vt[] = {(void *)sub_qi, (void *)sub_addref, (void *)sub_release, (void *)not_implemented,
                               (void *)find_connection_point};
static void *point_vt[] = {(void *)sub_qi, (void *)sub_addref, (void *)sub_release, (void *)not_implemented,
                           (void *)not_implemented, (void *)advise, (void *)unadvise, (void *)not_implemented};

static const Class classes[] = {
    {"IPCamera", "9EC20369-0FDC-431C-858B-8EFAA2D889F4", "4911A3C2-B16C-473D-9804-3C1E83E882A0", config_vt},
    {"ImageOverlay", "88F1B1E3-CBE5-4FD5-BF16-FEAA4ABB6082", "39A5483D-152C-4628-80D6-28DC92F97751", overlay_vt},
    {"MotionZone", "F1F1FD36-F01B-440E-8149-47DDDFBB614C", "96DD6AF2-3802-43BF-A159-09BBA412FAFE", config_vt},
    {"MotionZoneCollection", "23B5181A-9C39-462A-AF40-034A4532A287", "0970CF50-678B-4E7F-A686-25F32D433072", collection_vt},
    {"OutputVideoFile", "72480A5A-EBA2-41C3-8104-F6D369F4036F", "6804FF4B-913B-4B82-A761-5CCAF6650205", config_vt},
    {"OverlayCollection", "9479C137-135E-467D-9360-471E37E25D0E", "95817658-0CDA-4B86-AC88-54591E232068", collection_vt},
    {"VideoCapture", "921C1241-1FA6-4928-B3C0-3DF9232349F9", "9CA41286-ED2E-456B-9A5C-164717A84DF9", capture_vt},
    {"VideoCaptureUtils", "0653A7C2-9541-43DD-840B-1C6D7A66A40D", "CBC37783-5C75-475B-8611-93C9CA7BD3EC", utils_vt},
    {"VideoDevice", "2989DBF3-E379-478E-8E20-7C5EA35163E6", "8A40EA7D-692C-40EE-9258-6436D1724739", device_vt},
    {"VideoDisplayControl", "36C6D1BE-DF51-4A4D-B1F0-2D8422FAB6A7", "32FBD980-57C3-416B-810C-E8A8FAF3B248", display_vt},
    {"VideoFile", "2163EDF7-77E3-4A3A-9226-ED6B73906233", "70AF59AC-483A-4935-B493-833D39869646", config_vt},
};
static const Class frame_class = {"FrameImage", NULL, "8DB0EFD4-1001-4D67-9A1F-4E366E27F2DA", frame_vt};

static Obj *create(const Class *c)
{
    Obj *o = calloc(1, sizeof *o);
    o->vt = c->vt;
    o->cls = c;
    o->refs = 1;
    o->state = VCS_STOPPED;
    if (c->vt == capture_vt) {
        o->cpc = (Sub){container_vt, o, "B196B284-BAB4-101A-B69C-00AA00341D07"};
        o->cp = (Sub){point_vt, o, "B196B286-BAB4-101A-B69C-00AA00341D07"};
    }
    return o;
}

HRESULT CoCreateInstance(const GUID *clsid, void *outer, unsigned context, const GUID *iid, void **ppv)
{
    size_t i, n = sizeof classes / sizeof *classes;
    Obj *o;
    HRESULT hr;
    (void)outer, (void)context;
    *ppv = NULL;
    for (i = 0; i < n && !is(clsid, classes[i].clsid); i++) ;
    if (i == n) return CLASS_E_CLASSNOTAVAILABLE;
    o = create(&classes[i]);
    hr = qi(o, iid, ppv);
    done(o, "CoCreateInstance", hr, "created");
    release(o);
    return hr;
}
