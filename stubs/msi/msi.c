/*
 * Stand-in for Windows Installer's msi.dll on Linux: exports the 12 functions that MSI.cs
 * (torneTec.MSI.NativeMethods) calls, with the signatures of its DllImports (UTF-16 strings,
 * pointer-sized handles) and the Win32 codes that it checks.
 * The database calls hand on to Debian's libmsi, read-only; a handle is the libmsi object itself.
 * The installer service is a plain stand-in: it copies no files, but keeps one record per installed
 * product, by ProductCode, under $HOME/.msistub, and writes what it did into the log file.
 * A package that schedules a reboot ends with ERROR_SUCCESS_REBOOT_REQUIRED, as REBOOT=ReallySuppress asks.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <glib/gstdio.h>
#include <libmsi.h>

#define ERROR_OPEN_FAILED 110
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INSTALL_FAILURE 1603
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_UNKNOWN_PROPERTY 1608
#define ERROR_BAD_QUERY_SYNTAX 1615
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619
#define ERROR_INSTALL_PACKAGE_INVALID 1620
#define ERROR_FUNCTION_FAILED 1627
#define ERROR_PRODUCT_VERSION 1638
#define ERROR_SUCCESS_REBOOT_REQUIRED 3010
#define INSTALLLOGATTRIBUTES_APPEND 1

#define GROUP "Product"

typedef uint16_t WCHAR;

static int ui_level = 1;
static char *log_file;
static int log_append;

static char *utf8(const WCHAR *s)
{
    return s ? g_utf16_to_utf8(s, -1, NULL, NULL, NULL) : NULL;
}

/* Copies value into buf, which holds *len characters; *len goes out as the value's length. */
static unsigned put(const char *value, WCHAR *buf, int *len)
{
    glong n;
    g_autofree WCHAR *w = g_utf8_to_utf16(value ? value : "", -1, NULL, &n, NULL);
    unsigned er = n < *len ? 0 : ERROR_MORE_DATA;

    if (!er)
        memcpy(buf, w, (n + 1) * sizeof(WCHAR));
    *len = n;
    return er;
}

static char *record_path(const char *product_code)
{
    return g_build_filename(g_get_home_dir(), ".msistub", product_code, NULL);
}

/* Database calls, handed on to libmsi. */

unsigned MsiOpenDatabase(const WCHAR *path, uintptr_t persist, uintptr_t *db)
{
    g_autofree char *p = utf8(path);

    *db = (uintptr_t)libmsi_database_new(p, LIBMSI_DB_FLAGS_READONLY, NULL, NULL);
    return *db ? 0 : ERROR_OPEN_FAILED;
}

unsigned MsiDatabaseOpenView(uintptr_t db, const WCHAR *query, uintptr_t *view)
{
    g_autofree char *q = utf8(query);

    *view = (uintptr_t)libmsi_query_new((LibmsiDatabase *)db, q, NULL);
    return *view ? 0 : ERROR_BAD_QUERY_SYNTAX;
}

uintptr_t MsiCreateRecord(unsigned count)
{
    return (uintptr_t)libmsi_record_new(count);
}

unsigned MsiRecordSetString(uintptr_t record, unsigned field, const WCHAR *value)
{
    g_autofree char *v = utf8(value);

    return libmsi_record_set_string((LibmsiRecord *)record, field, v) ? 0 : ERROR_INVALID_PARAMETER;
}

unsigned MsiViewExecute(uintptr_t view, uintptr_t record)
{
    return libmsi_query_execute((LibmsiQuery *)view, (LibmsiRecord *)record, NULL) ? 0 : ERROR_FUNCTION_FAILED;
}

unsigned MsiViewFetch(uintptr_t view, uintptr_t *record)
{
    *record = (uintptr_t)libmsi_query_fetch((LibmsiQuery *)view, NULL);
    return *record ? 0 : ERROR_NO_MORE_ITEMS;
}

unsigned MsiRecordGetString(uintptr_t record, unsigned field, WCHAR *buf, int *len)
{
    g_autofree char *v = libmsi_record_get_string((LibmsiRecord *)record, field);

    return put(v, buf, len);
}

unsigned MsiCloseHandle(uintptr_t handle)
{
    if (handle)
        g_object_unref((gpointer)handle);
    return 0;
}

/* The installer service. */

int MsiSetInternalUI(int level, void **wnd)
{
    int previous = ui_level;

    ui_level = level;
    return previous;
}

unsigned MsiEnableLog(unsigned mode, const WCHAR *file, unsigned attributes)
{
    g_free(log_file);
    log_file = utf8(file);
    log_append = attributes & INSTALLLOGATTRIBUTES_APPEND;
    return 0;
}

/* Reads the package's Property table into props. */
static gboolean read_properties(const char *package, GKeyFile *props)
{
    LibmsiDatabase *db = libmsi_database_new(package, LIBMSI_DB_FLAGS_READONLY, NULL, NULL);
    LibmsiQuery *query;
    LibmsiRecord *row;

    if (!db)
        return FALSE;
    query = libmsi_query_new(db, "SELECT `Property`, `Value` FROM `Property`", NULL);
    if (query && libmsi_query_execute(query, NULL, NULL))
    {
        while ((row = libmsi_query_fetch(query, NULL)))
        {
            g_autofree char *name = libmsi_record_get_string(row, 1);
            g_autofree char *value = libmsi_record_get_string(row, 2);

            g_key_file_set_string(props, GROUP, name, value);
            g_object_unref(row);
        }
    }
    g_clear_object(&query);
    g_object_unref(db);
    return TRUE;
}

/* Writes the product's record: its properties and where and when it was installed. */
static unsigned save(GKeyFile *props, const char *package, const char *path)
{
    g_autoptr(GDateTime) now = g_date_time_new_now_local();
    g_autofree char *date = g_date_time_format(now, "%Y%m%d");
    g_autofree char *local = g_canonicalize_filename(package, NULL);
    g_autofree char *source = g_path_get_dirname(local);
    g_autofree char *folder = g_path_get_dirname(path);

    g_key_file_set_string(props, GROUP, "InstallDate", date);
    g_key_file_set_string(props, GROUP, "LocalPackage", local);
    g_key_file_set_string(props, GROUP, "InstallSource", source);
    g_mkdir_with_parents(folder, 0755);
    return g_key_file_save_to_file(props, path, NULL) ? 0 : ERROR_INSTALL_FAILURE;
}

static unsigned install(const char *package, const char *command_line, GKeyFile *props, const char **action)
{
    g_auto(GStrv) pairs = g_strsplit(command_line ? command_line : "", " ", -1);
    g_autoptr(GKeyFile) record = g_key_file_new();
    g_autofree char *code = NULL, *path = NULL, *removal = NULL, *version = NULL, *installed_version = NULL;
    gboolean installed;
    int i;

    if (!read_properties(package, props))
        return ERROR_INSTALL_PACKAGE_OPEN_FAILED;
    for (i = 0; pairs[i]; i++)
    {
        char *eq = strchr(pairs[i], '=');

        if (eq)
        {
            *eq = '\0';
            g_key_file_set_string(props, GROUP, pairs[i], eq + 1);
        }
    }
    code = g_key_file_get_string(props, GROUP, "ProductCode", NULL);
    if (!code)
        return ERROR_INSTALL_PACKAGE_INVALID;
    path = record_path(code);
    installed = g_key_file_load_from_file(record, path, G_KEY_FILE_NONE, NULL);
    removal = g_key_file_get_string(props, GROUP, "REMOVE", NULL);
    if (removal && !strcmp(removal, "ALL"))
    {
        *action = "Removal";
        return installed && !g_remove(path) ? 0 : ERROR_UNKNOWN_PRODUCT;
    }
    if (g_key_file_has_key(props, GROUP, "REINSTALL", NULL))
    {
        *action = "Repair";
        return installed ? save(props, package, path) : ERROR_UNKNOWN_PRODUCT;
    }
    if (installed)
    {
        version = g_key_file_get_string(props, GROUP, "ProductVersion", NULL);
        installed_version = g_key_file_get_string(record, GROUP, "ProductVersion", NULL);
        return g_strcmp0(version, installed_version) ? ERROR_PRODUCT_VERSION : 0;
    }
    return save(props, package, path);
}

/* Tells whether the query finds a row in the database. */
static gboolean finds_row(LibmsiDatabase *db, const char *sql)
{
    LibmsiQuery *query = libmsi_query_new(db, sql, NULL);
    LibmsiRecord *row = query && libmsi_query_execute(query, NULL, NULL) ? libmsi_query_fetch(query, NULL) : NULL;
    gboolean found = row != NULL;

    g_clear_object(&row);
    g_clear_object(&query);
    return found;
}

/* Tells whether the package's InstallExecuteSequence schedules a reboot; the stand-in never reboots. */
static gboolean schedules_reboot(const char *package)
{
    LibmsiDatabase *db = libmsi_database_new(package, LIBMSI_DB_FLAGS_READONLY, NULL, NULL);
    gboolean found = db && finds_row(db, "SELECT `Name` FROM `_Tables` WHERE `Name` = 'InstallExecuteSequence'") &&
                     finds_row(db, "SELECT `Action` FROM `InstallExecuteSequence` WHERE `Action` = 'ScheduleReboot'");

    g_clear_object(&db);
    return found;
}

unsigned MsiInstallProduct(const WCHAR *package, const WCHAR *command_line)
{
    g_autofree char *p = utf8(package), *c = utf8(command_line);
    g_autoptr(GKeyFile) props = g_key_file_new();
    const char *action = "Installation";
    unsigned er = install(p, c, props, &action);
    FILE *log = log_file ? fopen(log_file, log_append ? "a" : "w") : NULL;

    if (!er && schedules_reboot(p))
        er = ERROR_SUCCESS_REBOOT_REQUIRED;
    if (log)
    {
        g_autofree char *code = g_key_file_get_string(props, GROUP, "ProductCode", NULL);
        g_autofree char *name = g_key_file_get_string(props, GROUP, "ProductName", NULL);
        g_autofree char *version = g_key_file_get_string(props, GROUP, "ProductVersion", NULL);

        fprintf(log, "MsiInstallProduct(%s, %s)\n", p, c);
        fprintf(log, "Product: %s %s %s -- %s completed with status %u.\n",
                name ? name : "", version ? version : "", code ? code : "", action, er);
        fclose(log);
    }
    return er;
}

unsigned MsiGetProductInfo(const WCHAR *product, const WCHAR *property, WCHAR *buf, int *len)
{
    static const char *keys[][2] = {
        { "VersionString", "ProductVersion" }, { "InstalledProductName", "ProductName" },
        { "Publisher", "Manufacturer" }, { "InstalledLanguage", "ProductLanguage" },
        { "HelpLink", "ARPHELPLINK" }, { "HelpTelephone", "ARPHELPTELEPHONE" },
        { "URLInfoAbout", "ARPURLINFOABOUT" }, { "URLUpdateInfo", "ARPURLUPDATEINFO" },
        { "InstallLocation", "ARPINSTALLLOCATION" }, { "InstallDate", "InstallDate" },
        { "InstallSource", "InstallSource" }, { "LocalPackage", "LocalPackage" },
        { "VersionMajor", "ProductVersion" }, { "VersionMinor", "ProductVersion" }
    };
    g_autofree char *code = utf8(product), *name = utf8(property), *path = record_path(code), *value = NULL;
    g_autoptr(GKeyFile) record = g_key_file_new();
    unsigned i, parts[2] = { 0, 0 };

    if (!g_key_file_load_from_file(record, path, G_KEY_FILE_NONE, NULL))
        return ERROR_UNKNOWN_PRODUCT;
    for (i = 0; i < G_N_ELEMENTS(keys) && strcmp(name, keys[i][0]); i++)
        ;
    if (i == G_N_ELEMENTS(keys))
        return ERROR_UNKNOWN_PROPERTY;
    value = g_key_file_get_string(record, GROUP, keys[i][1], NULL);
    if (i >= 12)
    {
        sscanf(value ? value : "", "%u.%u", &parts[0], &parts[1]);
        g_free(value);
        value = g_strdup_printf("%u", parts[i - 12]);
    }
    return put(value, buf, len);
}
