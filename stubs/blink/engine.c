/*
 * Stand-in for the browser engine's native DLL (node.dll, built as libnode.so) and for the user32
 * calls of WindowsApi (built as libuser32.so), so that Lemon.News runs under Mono. It is not an
 * engine: windows are records, loading a URL is one HTTP GET, and every call is written to the log
 * file named by WKE_STUB_LOG (standard error when unset). A line appended to the file named by
 * WKE_STUB_CONTROL acts as the page would: "open URL" calls the create-view callback, "call NAME"
 * calls the script function bound under NAME.
 */
#include <netdb.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

typedef void (*loading_finish_cb)(void *view, void *param, const char *url, int result, const char *reason);
typedef void *(*create_view_cb)(void *view, void *param, int navigation_type, const char *url);
typedef int64_t (*js_native_fn)(void *es, void *param);

typedef struct {
    int used, type, x, y, width, height, cookies, shown;
    void *parent;
    char title[256], user_agent[1024], url[2048];
    char *html;
    loading_finish_cb on_finish;
    void *finish_param;
    create_view_cb on_create;
    void *create_param;
} window_t;

#define MAX_WINDOWS 16
#define MAX_FUNCTIONS 32
#define MAX_VALUES 64

static window_t windows[MAX_WINDOWS];
static struct { char name[128]; js_native_fn fn; void *param; } functions[MAX_FUNCTIONS];
static char *values[MAX_VALUES]; /* string jsValues; a jsValue is its index + 1 */
static int value_count;
static uint16_t temp_wide[65536];
static pthread_t control_thread;
static volatile int running;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static const char *DEFAULT_USER_AGENT = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/69.0.2987.98 Safari/537.36";
enum { JS_NULL = -1, JS_FALSE = -2, JS_TRUE = -3 };

static void log_call(const char *format, ...)
{
    const char *path = getenv("WKE_STUB_LOG");
    FILE *out = path ? fopen(path, "a") : stderr;
    if (!out) return;
    va_list args;
    va_start(args, format);
    vfprintf(out, format, args);
    va_end(args);
    fputc('\n', out);
    if (out != stderr) fclose(out); else fflush(out);
}

/* UTF-16 (the engine's wchar_t) to a new UTF-8 string. */
static char *utf8(const uint16_t *wide)
{
    size_t n = 0;
    while (wide && wide[n]) n++;
    char *out = malloc(n * 4 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = wide[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (wide[++i] - 0xDC00);
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

static window_t *window_of(void *view)
{
    window_t *w = view;
    return w >= windows && w < windows + MAX_WINDOWS && w->used ? w : NULL;
}

/* One HTTP GET. Returns 0 and the body on a 2xx or 3xx answer, else -1 and the reason. */
static int http_get(const char *url, char **body, char *reason, size_t reason_size)
{
    char host[256], port[8] = "80";
    const char *path;
    if (strncmp(url, "http://", 7) != 0) { snprintf(reason, reason_size, "unsupported URL: %s", url); return -1; }
    const char *start = url + 7, *end = start + strcspn(start, ":/");
    snprintf(host, sizeof host, "%.*s", (int)(end - start), start);
    if (*end == ':') { snprintf(port, sizeof port, "%.*s", (int)strcspn(end + 1, "/"), end + 1); end += 1 + strcspn(end + 1, "/"); }
    path = *end ? end : "/";

    struct addrinfo hints = { .ai_family = AF_UNSPEC, .ai_socktype = SOCK_STREAM }, *addresses;
    if (getaddrinfo(host, port, &hints, &addresses) != 0) { snprintf(reason, reason_size, "cannot resolve %s", host); return -1; }
    int fd = -1;
    for (struct addrinfo *a = addresses; a && fd < 0; a = a->ai_next) {
        fd = socket(a->ai_family, a->ai_socktype, a->ai_protocol);
        if (fd >= 0 && connect(fd, a->ai_addr, a->ai_addrlen) != 0) { close(fd); fd = -1; }
    }
    freeaddrinfo(addresses);
    if (fd < 0) { snprintf(reason, reason_size, "cannot connect to %s:%s", host, port); return -1; }

    char request[4096];
    int length = snprintf(request, sizeof request, "GET %s HTTP/1.0\r\nHost: %s\r\nConnection: close\r\n\r\n", path, host);
    if (write(fd, request, length) != length) { close(fd); snprintf(reason, reason_size, "cannot send the request"); return -1; }
    size_t size = 0, capacity = 65536;
    char *answer = malloc(capacity);
    ssize_t got;
    while ((got = read(fd, answer + size, capacity - size - 1)) > 0) {
        size += got;
        if (size + 1 >= capacity) answer = realloc(answer, capacity *= 2);
    }
    close(fd);
    answer[size] = 0;
    int status = 0;
    sscanf(answer, "HTTP/%*s %d", &status);
    if (status < 200 || status >= 400) {
        snprintf(reason, reason_size, status ? "HTTP %d" : "no HTTP answer", status);
        free(answer);
        return -1;
    }
    char *content = strstr(answer, "\r\n\r\n");
    *body = strdup(content ? content + 4 : "");
    free(answer);
    return 0;
}

static int64_t string_value(const char *text)
{
    pthread_mutex_lock(&lock);
    int slot = value_count++ % MAX_VALUES;
    free(values[slot]);
    values[slot] = strdup(text ? text : "");
    pthread_mutex_unlock(&lock);
    return slot + 1;
}

static void act(const char *line)
{
    if (strncmp(line, "open ", 5) == 0) {
        for (int i = 0; i < MAX_WINDOWS; i++) {
            if (windows[i].used && windows[i].on_create) {
                void *created = windows[i].on_create(&windows[i], windows[i].create_param, 0, line + 5);
                log_call("page open %s -> create-view returned %p", line + 5, created);
                return;
            }
        }
        log_call("page open %s: no create-view callback", line + 5);
    } else if (strncmp(line, "call ", 5) == 0) {
        for (int i = 0; i < MAX_FUNCTIONS; i++) {
            if (functions[i].fn && strcmp(functions[i].name, line + 5) == 0) {
                log_call("page call %s", line + 5);
                int64_t result = functions[i].fn(&windows[0], functions[i].param);
                log_call("page call %s returned %lld", line + 5, (long long)result);
                return;
            }
        }
        log_call("page call %s: no such function", line + 5);
    }
}

/* Follows the control file and acts on each complete line written to it. */
static void *follow_control(void *path)
{
    long offset = 0;
    char line[4096];
    while (running) {
        FILE *in = fopen(path, "r");
        if (in) {
            fseek(in, offset, SEEK_SET);
            while (running && fgets(line, sizeof line, in) && strchr(line, '\n')) {
                offset = ftell(in);
                line[strcspn(line, "\r\n")] = 0;
                act(line);
            }
            fclose(in);
        }
        usleep(100000);
    }
    return NULL;
}

void wkeInitialize(void)
{
    const char *control = getenv("WKE_STUB_CONTROL");
    log_call("wkeInitialize");
    if (control && !running) {
        FILE *reset = fopen(control, "w");
        if (reset) fclose(reset);
        running = 1;
        pthread_create(&control_thread, NULL, follow_control, (void *)control);
    }
}

void wkeFinalize(void)
{
    log_call("wkeFinalize");
    if (running && !pthread_equal(pthread_self(), control_thread)) { running = 0; pthread_join(control_thread, NULL); }
    else running = 0;
}

void *wkeCreateWebWindow(int type, void *parent, int x, int y, int width, int height)
{
    for (int i = 0; i < MAX_WINDOWS; i++) {
        if (!windows[i].used) {
            window_t *w = &windows[i];
            memset(w, 0, sizeof *w);
            w->used = 1; w->type = type; w->parent = parent; w->x = x; w->y = y; w->width = width; w->height = height;
            strcpy(w->user_agent, DEFAULT_USER_AGENT);
            log_call("wkeCreateWebWindow type=%d parent=%p x=%d y=%d width=%d height=%d -> window %d", type, parent, x, y, width, height, i);
            return w;
        }
    }
    log_call("wkeCreateWebWindow: no free window");
    return NULL;
}

void wkeSetWindowTitleW(void *view, const uint16_t *title)
{
    window_t *w = window_of(view);
    char *text = utf8(title);
    if (w) snprintf(w->title, sizeof w->title, "%s", text);
    log_call("wkeSetWindowTitleW %s", text);
    free(text);
}

void wkeSetCookieEnabled(void *view, _Bool enable)
{
    window_t *w = window_of(view);
    if (w) w->cookies = enable;
    log_call("wkeSetCookieEnabled %d", enable);
}

void wkeSetCookieJarPath(void *view, const uint16_t *path)
{
    char *text = utf8(path);
    log_call("wkeSetCookieJarPath %s", text);
    free(text);
}

const char *wkeGetUserAgent(void *view)
{
    window_t *w = window_of(view);
    log_call("wkeGetUserAgent");
    return w ? w->user_agent : DEFAULT_USER_AGENT;
}

void wkeSetUserAgentW(void *view, const uint16_t *agent)
{
    window_t *w = window_of(view);
    char *text = utf8(agent);
    if (w) snprintf(w->user_agent, sizeof w->user_agent, "%s", text);
    log_call("wkeSetUserAgentW %s", text);
    free(text);
}

void wkeJsBindFunction(const char *name, js_native_fn fn, void *param, unsigned int arg_count)
{
    for (int i = 0; i < MAX_FUNCTIONS; i++) {
        if (!functions[i].fn || strcmp(functions[i].name, name) == 0) {
            snprintf(functions[i].name, sizeof functions[i].name, "%s", name);
            functions[i].fn = fn;
            functions[i].param = param;
            break;
        }
    }
    log_call("wkeJsBindFunction %s args=%u", name, arg_count);
}

void wkeOnLoadingFinish(void *view, loading_finish_cb callback, void *param)
{
    window_t *w = window_of(view);
    if (w) { w->on_finish = callback; w->finish_param = param; }
    log_call("wkeOnLoadingFinish");
}

void wkeOnCreateView(void *view, create_view_cb callback, void *param)
{
    window_t *w = window_of(view);
    if (w) { w->on_create = callback; w->create_param = param; }
    log_call("wkeOnCreateView");
}

void wkeLoadURLW(void *view, const uint16_t *url)
{
    window_t *w = window_of(view);
    char *text = utf8(url), reason[512] = "", *body = NULL;
    log_call("wkeLoadURLW %s", text);
    int failed = http_get(text, &body, reason, sizeof reason);
    if (w && !failed) { snprintf(w->url, sizeof w->url, "%s", text); free(w->html); w->html = body; }
    else free(body);
    log_call(failed ? "loading %s failed: %s" : "loading %s succeeded", text, reason);
    if (w && w->on_finish) w->on_finish(w, w->finish_param, text, failed ? 1 : 0, reason);
    free(text);
}

void wkeLoadHTMLW(void *view, const uint16_t *html)
{
    window_t *w = window_of(view);
    char *text = utf8(html);
    log_call("wkeLoadHTMLW %s", text);
    if (w) { free(w->html); w->html = text; } else free(text);
}

void wkeShowWindow(void *view, _Bool show)
{
    window_t *w = window_of(view);
    if (w) w->shown = show;
    log_call("wkeShowWindow %d", show);
}

void wkeMoveToCenter(void *view)
{
    window_t *w = window_of(view);
    log_call("wkeMoveToCenter");
    if (w) { w->x = (1920 - w->width) / 2; w->y = (1080 - w->height) / 2; }
}

void *wkeGetWindowHandle(void *view)
{
    window_t *w = window_of(view);
    log_call("wkeGetWindowHandle");
    return w ? (void *)(uintptr_t)(0x1000 + (w - windows)) : NULL;
}

/* Scripts are not run; the page's HTML answers a script that asks for outerHTML. */
int64_t wkeRunJSW(void *view, const uint16_t *script)
{
    window_t *w = window_of(view);
    char *text = utf8(script);
    log_call("wkeRunJSW %s", text);
    int64_t result = w && strstr(text, "outerHTML") ? string_value(w->html) : string_value("undefined");
    free(text);
    return result;
}

void *wkeGlobalExec(void *view)
{
    log_call("wkeGlobalExec");
    return view;
}

const char *wkeGetString(const char *string)
{
    return string ? string : "";
}

const uint16_t *jsToTempStringW(void *es, int64_t value)
{
    const char *text = value == JS_NULL ? "null" : value == JS_TRUE ? "true" : value == JS_FALSE ? "false"
        : value >= 1 && value <= MAX_VALUES && values[value - 1] ? values[value - 1] : "undefined";
    size_t n = 0;
    /* UTF-8 to UTF-16; the text stays valid until the next call, as the engine's temp strings do. */
    for (const unsigned char *p = (const unsigned char *)text; *p && n < 65530;) {
        uint32_t c = *p++;
        if (c >= 0xF0) { c = (c & 7) << 18 | (p[0] & 0x3F) << 12 | (p[1] & 0x3F) << 6 | (p[2] & 0x3F); p += 3; }
        else if (c >= 0xE0) { c = (c & 0xF) << 12 | (p[0] & 0x3F) << 6 | (p[1] & 0x3F); p += 2; }
        else if (c >= 0xC0) { c = (c & 0x1F) << 6 | (p[0] & 0x3F); p += 1; }
        if (c >= 0x10000) { c -= 0x10000; temp_wide[n++] = 0xD800 + (c >> 10); temp_wide[n++] = 0xDC00 + (c & 0x3FF); }
        else temp_wide[n++] = c;
    }
    temp_wide[n] = 0;
    return temp_wide;
}

int64_t jsNull(void *es)
{
    return JS_NULL;
}

int64_t jsBoolean(void *es, _Bool value)
{
    return value ? JS_TRUE : JS_FALSE;
}

/* user32 */
void *GetForegroundWindow(void)
{
    log_call("GetForegroundWindow");
    return NULL;
}

int ReleaseCapture(void)
{
    log_call("ReleaseCapture");
    return 1;
}

intptr_t SendMessage(void *window, int message, int wparam, int lparam)
{
    log_call("SendMessage window=%p message=0x%x wparam=0x%x lparam=0x%x", window, message, wparam, lparam);
    return 0;
}
