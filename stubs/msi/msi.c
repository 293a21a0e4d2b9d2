/*
 * Stand-in for Windows Installer (msi.dll) on Linux: the entry points that JaldeMex.Installer.WindowsApi's
 * NativeMethods declares. Mono maps msi.dll to this library through JaldeMex.Installer.WindowsApi.dll.config.
 * It installs, repairs and removes stand-in packages (text files of Name=Value lines, see README.md) and keeps
 * the installed products in a store file: $JALDEMEX_MSI_STORE, default /var/lib/jaldemex-msi/products.
 * Strings are UTF-8 (Mono marshals CharSet.Auto so on Linux); results are Windows Installer error codes.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INSTALL_USEREXIT 1602
#define ERROR_INSTALL_FAILURE 1603
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_UNKNOWN_PROPERTY 1608
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619
#define ERROR_INSTALL_PACKAGE_INVALID 1620

#define MESSAGE_ERROR 0x01000000u
#define MESSAGE_INFO 0x04000000u
#define MESSAGE_INSTALLSTART 0x1A000000u
#define MESSAGE_INSTALLEND 0x1B000000u
#define MB_ICONERROR 0x10u
#define IDCANCEL 2
#define INSTALLSTATE_ABSENT 2

typedef int (*ui_handler)(void *context, unsigned int message_type, uintptr_t record);

/* Name=Value lines: a package's properties and File: entries, or one product of the store */
typedef struct { int n; char **key, **val; } props;
typedef struct { char code[40]; props p; } product;

static product *store;
static int store_count;
static props handles[256];              /* open packages and message records; handle = index + 1 */
static int handle_used[256];
static int ui_level = 1;
static ui_handler ui;
static unsigned int ui_filter;
static void *ui_context;

static const char *get(props *p, const char *key) {
    for (int i = 0; i < p->n; i++)
        if (strcmp(p->key[i], key) == 0)
            return p->val[i];
    return NULL;
}

static void set(props *p, const char *key, const char *val) {
    for (int i = 0; i < p->n; i++)
        if (strcmp(p->key[i], key) == 0) {
            free(p->val[i]);
            p->val[i] = strdup(val);
            return;
        }
    p->key = realloc(p->key, (p->n + 1) * sizeof(char *));
    p->val = realloc(p->val, (p->n + 1) * sizeof(char *));
    p->key[p->n] = strdup(key);
    p->val[p->n++] = strdup(val);
}

static void clear(props *p) {
    for (int i = 0; i < p->n; i++) {
        free(p->key[i]);
        free(p->val[i]);
    }
    free(p->key);
    free(p->val);
    memset(p, 0, sizeof *p);
}

static void upper(char *s) {
    for (; *s; s++)
        *s = toupper((unsigned char)*s);
}

static const char *store_path(void) {
    const char *path = getenv("JALDEMEX_MSI_STORE");
    return path && *path ? path : "/var/lib/jaldemex-msi/products";
}

/* Creates every parent directory of path */
static void make_parents(const char *path) {
    char *p = strdup(path);
    for (char *s = strchr(p + 1, '/'); s; s = strchr(s + 1, '/')) {
        *s = 0;
        mkdir(p, 0755);
        *s = '/';
    }
    free(p);
}

/* Reads Name=Value lines; a line "[code]" starts a product when products is given. Returns 0 if unreadable. */
static int read_lines(const char *path, props *p, int products) {
    FILE *f = fopen(path, "r");
    char line[8192];
    if (!f)
        return 0;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *eq = strchr(line, '=');
        if (products && line[0] == '[') {
            store = realloc(store, (store_count + 1) * sizeof(product));
            memset(&store[store_count], 0, sizeof(product));
            snprintf(store[store_count].code, sizeof store[0].code, "%.*s", (int)strcspn(line + 1, "]"), line + 1);
            p = &store[store_count++].p;
        } else if (eq && line[0] != '#' && p) {
            *eq = 0;
            set(p, line, eq + 1);
        }
    }
    fclose(f);
    return 1;
}

static void store_load(void) {
    for (int i = 0; i < store_count; i++)
        clear(&store[i].p);
    store_count = 0;
    read_lines(store_path(), NULL, 1);
}

static unsigned store_save(void) {
    char tmp[4096];
    snprintf(tmp, sizeof tmp, "%s.tmp", store_path());
    make_parents(tmp);
    FILE *f = fopen(tmp, "w");
    if (!f)
        return ERROR_INSTALL_FAILURE;
    for (int i = 0; i < store_count; i++) {
        fprintf(f, "[%s]\n", store[i].code);
        for (int j = 0; j < store[i].p.n; j++)
            fprintf(f, "%s=%s\n", store[i].p.key[j], store[i].p.val[j]);
    }
    return fclose(f) == 0 && rename(tmp, store_path()) == 0 ? 0 : ERROR_INSTALL_FAILURE;
}

static product *find(const char *code) {
    for (int i = 0; code && i < store_count; i++)
        if (strcasecmp(store[i].code, code) == 0)
            return &store[i];
    return NULL;
}

static void drop(product *pr) {
    clear(&pr->p);
    memmove(pr, pr + 1, (&store[--store_count] - pr) * sizeof(product));
}

static int new_handle(void) {
    for (int i = 0; i < 256; i++)
        if (!handle_used[i]) {
            handle_used[i] = 1;
            return i + 1;
        }
    return 0;
}

static props *handle(unsigned int h) {
    return h >= 1 && h <= 256 && handle_used[h - 1] ? &handles[h - 1] : NULL;
}

unsigned int MsiCloseHandle(unsigned int h) {
    props *p = handle(h);
    if (!p)
        return ERROR_INVALID_HANDLE;
    clear(p);
    handle_used[h - 1] = 0;
    return 0;
}

/* Sends a message to the external UI handler if its filter takes that message type; returns the handler's answer */
static int send(unsigned int type, const char *format, const char *arg) {
    char text[4096];
    if (!ui || !(ui_filter & (1u << (type >> 24))))
        return 0;
    int h = new_handle();
    if (!h)
        return 0;
    snprintf(text, sizeof text, format, arg);
    set(handle(h), "", text);
    int answer = ui(ui_context, type, (uintptr_t)h);
    MsiCloseHandle(h);
    return answer;
}

/* Copies a value into a caller's buffer of *cch characters, Windows Installer style */
static unsigned copy_out(const char *value, char *buf, int *cch) {
    int len = strlen(value);
    if (!cch)
        return ERROR_INVALID_PARAMETER;
    if (buf && *cch > len) {
        memcpy(buf, value, len + 1);
        *cch = len;
        return 0;
    }
    if (buf && *cch > 0)
        snprintf(buf, *cch, "%s", value);
    *cch = len;
    return buf ? ERROR_MORE_DATA : 0;
}

/* Command line: NAME=value or NAME="value with spaces", separated by blanks */
static void apply_command_line(props *p, const char *s) {
    char name[256], value[4096];
    while (s && *s) {
        int n = 0, v = 0;
        while (isspace((unsigned char)*s))
            s++;
        while (*s && *s != '=' && !isspace((unsigned char)*s) && n < 255)
            name[n++] = *s++;
        while (isspace((unsigned char)*s))
            s++;
        if (*s != '=')
            continue;
        for (s++; isspace((unsigned char)*s); s++)
            ;
        char end = *s == '"' ? *s++ : ' ';
        while (*s && *s != end && !(end == ' ' && isspace((unsigned char)*s)) && v < 4095)
            value[v++] = *s++;
        if (*s == '"')
            s++;
        name[n] = value[v] = 0;
        set(p, name, value);
    }
}

static void file_path(product *pr, const char *relative, char *path) {
    snprintf(path, 4096, "%s/%s", get(&pr->p, "InstallLocation"), relative);
}

/* The relative path of a File: entry (text) or a Source: entry (a file taken from the package's folder), else NULL */
static const char *entry_path(const char *key) {
    return strncmp(key, "File:", 5) == 0 ? key + 5 : strncmp(key, "Source:", 7) == 0 ? key + 7 : NULL;
}

/* Copies the uncompressed source file name from the folder of the product's source package to path */
static int copy_source(product *pr, const char *name, const char *path) {
    const char *package = get(&pr->p, "LastUsedSource") ? get(&pr->p, "LastUsedSource") : get(&pr->p, "LocalPackage");
    char source[4096], buf[65536];
    size_t n;
    snprintf(source, sizeof source, "%.*s/%s", (int)(strrchr(package, '/') - package), package, name);
    FILE *in = fopen(source, "rb"), *out = in ? fopen(path, "wb") : NULL;
    int ok = out != NULL;
    while (ok && (n = fread(buf, 1, sizeof buf, in)) > 0)
        ok = fwrite(buf, 1, n, out) == n;
    if (in)
        fclose(in);
    return out && fclose(out) == 0 && ok;
}

/* Writes every File: and Source: entry of a product under its InstallLocation */
static unsigned place_files(product *pr) {
    char path[4096];
    for (int i = 0; i < pr->p.n; i++) {
        const char *relative = entry_path(pr->p.key[i]);
        if (!relative)
            continue;
        if (!*get(&pr->p, "InstallLocation"))
            return ERROR_INSTALL_FAILURE;
        file_path(pr, relative, path);
        if (send(MESSAGE_INFO, "Copying new files: %s", path) == IDCANCEL)
            return ERROR_INSTALL_USEREXIT;
        make_parents(path);
        int written;
        if (relative == pr->p.key[i] + 5) {
            FILE *f = fopen(path, "w");
            written = f && fprintf(f, "%s\n", pr->p.val[i]) >= 0 && fclose(f) == 0;
        } else
            written = copy_source(pr, pr->p.val[i], path);
        if (!written) {
            send(MESSAGE_ERROR | MB_ICONERROR, "Error writing to file: %s", path);
            return ERROR_INSTALL_FAILURE;
        }
    }
    return 0;
}

/* Deletes a product's files and the folders they leave empty, up to and including its InstallLocation */
static void remove_files(product *pr) {
    char path[4096];
    const char *location = get(&pr->p, "InstallLocation");
    for (int i = 0; i < pr->p.n; i++) {
        if (!entry_path(pr->p.key[i]))
            continue;
        file_path(pr, entry_path(pr->p.key[i]), path);
        send(MESSAGE_INFO, "Removing files: %s", path);
        unlink(path);
        for (char *slash = strrchr(path, '/'); slash && slash - path > (long)strlen(location); slash = strrchr(path, '/')) {
            *slash = 0;
            if (rmdir(path) != 0)
                break;
        }
    }
    if (*location)
        rmdir(location);
}

static unsigned finish(unsigned result, const char *code) {
    unsigned saved = store_save();
    send(MESSAGE_INSTALLEND, "Installation operation completed: %s", code);
    return result ? result : saved;
}

static unsigned uninstall(product *pr) {
    char code[40];
    strcpy(code, pr->code);
    send(MESSAGE_INSTALLSTART, "Removing product %s", code);
    remove_files(pr);
    drop(pr);
    return finish(0, code);
}

static unsigned install(props *package, const char *package_path) {
    const char *code = get(package, "ProductCode"), *upgrade = get(package, "UpgradeCode");
    const char *location = get(package, "INSTALLDIR") ? get(package, "INSTALLDIR") : get(package, "TARGETDIR");
    char local[4096];
    product pr = { { 0 }, { 0 } };
    if (!code || strlen(code) != 38)
        return ERROR_INSTALL_PACKAGE_INVALID;
    snprintf(pr.code, sizeof pr.code, "%s", code);
    upper(pr.code);
    send(MESSAGE_INSTALLSTART, "Installing product %s", pr.code);
    /* Major upgrade: the products of the same UpgradeCode are replaced */
    for (int i = store_count - 1; upgrade && i >= 0; i--)
        if (strcasecmp(store[i].code, pr.code) != 0 && get(&store[i].p, "UpgradeCode")
            && strcasecmp(get(&store[i].p, "UpgradeCode"), upgrade) == 0) {
            remove_files(&store[i]);
            drop(&store[i]);
        }
    set(&pr.p, "UpgradeCode", upgrade ? upgrade : "");
    set(&pr.p, "ProductName", get(package, "ProductName") ? get(package, "ProductName") : "");
    set(&pr.p, "VersionString", get(package, "ProductVersion") ? get(package, "ProductVersion") : "");
    set(&pr.p, "PackageCode", get(package, "PackageCode") ? get(package, "PackageCode") : "");
    set(&pr.p, "InstallLocation", location ? location : "");
    set(&pr.p, "LocalPackage", realpath(package_path, local) ? local : package_path);
    for (int i = 0; i < package->n; i++)
        if (entry_path(package->key[i]))
            set(&pr.p, package->key[i], package->val[i]);
    unsigned result = place_files(&pr);
    if (result != 0) {
        remove_files(&pr);
        clear(&pr.p);
        return finish(result, pr.code);
    }
    product *old = find(pr.code);
    if (old) {
        clear(&old->p);
        *old = pr;
    } else {
        store = realloc(store, (store_count + 1) * sizeof(product));
        store[store_count++] = pr;
    }
    return finish(0, pr.code);
}

unsigned int MsiSetInternalUI(unsigned int level, void *window) {
    unsigned int previous = ui_level;
    ui_level = level;
    return previous;
}

unsigned int MsiSetExternalUIRecord(ui_handler handler, unsigned int filter, void *context, ui_handler *previous) {
    if (previous)
        *previous = ui;
    ui = handler;
    ui_filter = filter;
    ui_context = context;
    return 0;
}

unsigned int MsiInstallProduct(const char *package_path, const char *command_line) {
    props package = { 0 };
    if (!package_path || !read_lines(package_path, &package, 0))
        return ERROR_INSTALL_PACKAGE_OPEN_FAILED;
    apply_command_line(&package, command_line);
    store_load();
    const char *remove = get(&package, "REMOVE");
    product *pr = find(get(&package, "ProductCode"));
    unsigned result = remove && strcasecmp(remove, "ALL") == 0
        ? (pr ? uninstall(pr) : ERROR_UNKNOWN_PRODUCT)
        : install(&package, package_path);
    clear(&package);
    return result;
}

unsigned int MsiConfigureProductEx(const char *code, int level, int state, const char *command_line) {
    store_load();
    product *pr = find(code);
    if (!pr)
        return ERROR_UNKNOWN_PRODUCT;
    if (state == INSTALLSTATE_ABSENT)
        return uninstall(pr);
    send(MESSAGE_INSTALLSTART, "Configuring product %s", pr->code);
    return finish(place_files(pr), pr->code);
}

unsigned int MsiConfigureProduct(const char *code, int level, int state) {
    return MsiConfigureProductEx(code, level, state, "");
}

unsigned int MsiSourceListAddSource(const char *code, const char *user, unsigned int reserved, const char *source) {
    store_load();
    product *pr = find(code);
    if (!pr)
        return ERROR_UNKNOWN_PRODUCT;
    if (!source || reserved)
        return ERROR_INVALID_PARAMETER;
    set(&pr->p, "LastUsedSource", source);
    return store_save();
}

/* Repair: every file of the product is written again from the package content kept in the store */
unsigned int MsiReinstallProduct(const char *code, unsigned int mode) {
    store_load();
    product *pr = find(code);
    if (!pr)
        return ERROR_UNKNOWN_PRODUCT;
    send(MESSAGE_INSTALLSTART, "Repairing product %s", pr->code);
    return finish(place_files(pr), pr->code);
}

unsigned int MsiOpenPackageEx(const char *package_path, unsigned int options, unsigned int *h) {
    int n = new_handle();
    if (!h)
        return ERROR_INVALID_PARAMETER;
    if (!n || !package_path || !read_lines(package_path, handle(n), 0)) {
        if (n)
            MsiCloseHandle(n);
        return ERROR_INSTALL_PACKAGE_OPEN_FAILED;
    }
    *h = n;
    return 0;
}

unsigned int MsiGetProperty(unsigned int h, const char *name, char *buf, int *cch) {
    props *p = handle(h);
    if (!p)
        return ERROR_INVALID_HANDLE;
    const char *value = name ? get(p, name) : NULL;
    return copy_out(value ? value : "", buf, cch);
}

unsigned int MsiGetProductInfo(const char *code, const char *property, char *buf, int *cch) {
    store_load();
    product *pr = find(code);
    if (!pr)
        return ERROR_UNKNOWN_PRODUCT;
    const char *value = property && !entry_path(property) ? get(&pr->p, property) : NULL;
    return value ? copy_out(value, buf, cch) : ERROR_UNKNOWN_PROPERTY;
}

unsigned int MsiEnumRelatedProducts(const char *upgrade_code, unsigned int reserved, unsigned int index, char *buf) {
    if (!upgrade_code || !buf || reserved)
        return ERROR_INVALID_PARAMETER;
    store_load();
    for (int i = 0; i < store_count; i++) {
        const char *upgrade = get(&store[i].p, "UpgradeCode");
        if (upgrade && strcasecmp(upgrade, upgrade_code) == 0 && index-- == 0) {
            strcpy(buf, store[i].code);
            return 0;
        }
    }
    return ERROR_NO_MORE_ITEMS;
}

unsigned int MsiFormatRecord(unsigned int install, uintptr_t record, char *buf, int *cch) {
    props *p = handle((unsigned int)record);
    return p ? copy_out(get(p, ""), buf, cch) : ERROR_INVALID_HANDLE;
}
