/*
 * Stand-in for the Windows telephony service (Tapi32.dll), built as libTapi32.so: the line*
 * functions that the TAPI 2 wrapper imports, with TAPI's struct layouts (as far as the wrapper
 * reads them), its dwTotalSize / dwNeededSize / dwUsedSize protocol, ASCII strings and 32-bit handles.
 * Events go through the callback given to lineInitializeEx. As Windows does through the hidden
 * window of LINEINITIALIZEEXOPTION_USEHIDDENWINDOW, they reach the thread that called
 * lineInitializeEx through its message loop: lineInitializeEx starts Tapi32Events.Start (the C#
 * beside this file, Tapi32Events.dll beside this library) through Mono's embedding API; it posts
 * each event to that thread's SynchronizationContext, or, where there is none, delivers it from a
 * background thread of its own. lineShutdown stops the delivery to that application.
 * The lines, the dialing location and the far end's folder come from the settings file shared
 * with the KDTele stand-in (TELEPHONY_SETTINGS, else telephony.ini beside this library).
 * The far end: a number (tab, name) written to <FarEnd>/incoming rings the open line once;
 * a file <FarEnd>/hangup disconnects the current call; what the far end sees goes to farend.log.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef uint32_t DWORD;
typedef int32_t LONG;
typedef uintptr_t HANDLE;
typedef void (*LINECALLBACK)(DWORD hDevice, DWORD dwMessage, DWORD dwInstance, DWORD dwParam1, DWORD dwParam2, DWORD dwParam3);

#define LINEERR_BADDEVICEID 0x80000002
#define LINEERR_INCOMPATIBLEAPIVERSION 0x8000000C
#define LINEERR_INVALAPPHANDLE 0x80000014
#define LINEERR_INVALCALLHANDLE 0x80000018
#define LINEERR_INVALCALLSTATE 0x8000001C
#define LINEERR_INVALCOMPLETIONID 0x8000001F
#define LINEERR_INVALLINEHANDLE 0x8000002B
#define LINEERR_OPERATIONUNAVAIL 0x80000049
#define LINEERR_RESOURCEUNAVAIL 0x8000004B
#define LINEERR_STRUCTURETOOSMALL 0x8000004D

enum { LINE_CALLINFO = 1, LINE_CALLSTATE = 2, LINE_REPLY = 12, LINE_APPNEWCALL = 23 };
enum { IDLE = 0x1, OFFERING = 0x2, DIALTONE = 0x8, DIALING = 0x10, CONNECTED = 0x100, PROCEEDING = 0x200,
       ONHOLDPENDTRANSFER = 0x2000, DISCONNECTED = 0x4000 };
#define ALL_STATES (IDLE | OFFERING | DIALTONE | DIALING | CONNECTED | PROCEEDING | ONHOLDPENDTRANSFER | DISCONNECTED)
#define PRIVILEGE_OWNER 0x4
#define ORIGIN_OUTBOUND 0x1
#define ORIGIN_INBOUND 0x80
#define PARTYID_NAME 0x4
#define PARTYID_ADDRESS 0x8

typedef struct { DWORD dwDialPause, dwDialSpeed, dwDigitDuration, dwWaitForDialtone; } LINEDIALPARAMS;
typedef struct { DWORD dwTotalSize, dwNeededSize, dwUsedSize; } VARSTRUCT;

typedef struct {
	DWORD dwTotalSize, dwNeededSize, dwUsedSize, dwProviderInfoSize, dwProviderInfoOffset, dwSwitchInfoSize,
		dwSwitchInfoOffset, dwPermanentLineID, dwLineNameSize, dwLineNameOffset, dwStringFormat, dwAddressModes,
		dwNumAddresses, dwBearerModes, dwMaxRate, dwMediaModes, dwGenerateToneModes, dwGenerateToneMaxNumFreq,
		dwGenerateDigitModes, dwMonitorToneMaxNumFreq, dwMonitorToneMaxNumEntries, dwMonitorDigitModes,
		dwGatherDigitsMinTimeout, dwGatherDigitsMaxTimeout, dwMedCtlDigitMaxListSize, dwMedCtlMediaMaxListSize,
		dwMedCtlToneMaxListSize, dwMedCtlCallStateMaxListSize, dwDevCapFlags, dwMaxNumActiveCalls, dwAnswerMode,
		dwRingModes, dwLineStates, dwUUIAcceptSize, dwUUIAnswerSize, dwUUIMakeCallSize, dwUUIDropSize,
		dwUUISendUserUserInfoSize, dwUUICallInfoSize;
	LINEDIALPARAMS MinDialParams, MaxDialParams, DefaultDialParams;
	DWORD dwNumTerminals, dwTerminalCapsSize, dwTerminalCapsOffset, dwTerminalTextEntrySize, dwTerminalTextSize,
		dwTerminalTextOffset, dwDevSpecificSize, dwDevSpecificOffset, dwLineFeatures;
} LINEDEVCAPS;

typedef struct {
	DWORD dwTotalSize, dwNeededSize, dwUsedSize, dwLineDeviceID, dwAddressSize, dwAddressOffset, dwDevSpecificSize,
		dwDevSpecificOffset, dwAddressSharing, dwAddressStates, dwCallInfoStates, dwCallerIDFlags, dwCalledIDFlags,
		dwConnectedIDFlags, dwRedirectionIDFlags, dwRedirectingIDFlags, dwCallStates, dwDialToneModes, dwBusyModes,
		dwSpecialInfo, dwDisconnectModes, dwMaxNumActiveCalls, dwMaxNumOnHoldCalls, dwMaxNumOnHoldPendingCalls,
		dwMaxNumConference, dwMaxNumTransConf, dwAddrCapFlags, dwCallFeatures;
} LINEADDRESSCAPS;

typedef struct {
	DWORD dwTotalSize, dwNeededSize, dwUsedSize;
	HANDLE hLine;
	DWORD dwLineDeviceID, dwAddressID, dwBearerMode, dwRate, dwMediaMode, dwAppSpecific, dwCallID, dwRelatedCallID,
		dwCallParamFlags, dwCallStates, dwMonitorDigitModes, dwMonitorMediaModes;
	LINEDIALPARAMS DialParams;
	DWORD dwOrigin, dwReason, dwCompletionID, dwNumOwners, dwNumMonitors, dwCountryCode, dwTrunk,
		dwCallerIDFlags, dwCallerIDSize, dwCallerIDOffset, dwCallerIDNameSize, dwCallerIDNameOffset,
		dwCalledIDFlags, dwCalledIDSize, dwCalledIDOffset, dwCalledIDNameSize, dwCalledIDNameOffset,
		dwConnectedIDFlags, dwConnectedIDSize, dwConnectedIDOffset, dwConnectedIDNameSize, dwConnectedIDNameOffset,
		dwRedirectionIDFlags, dwRedirectionIDSize, dwRedirectionIDOffset, dwRedirectionIDNameSize, dwRedirectionIDNameOffset,
		dwRedirectingIDFlags, dwRedirectingIDSize, dwRedirectingIDOffset, dwRedirectingIDNameSize, dwRedirectingIDNameOffset,
		dwAppNameSize, dwAppNameOffset, dwDisplayableAddressSize, dwDisplayableAddressOffset, dwCalledPartySize,
		dwCalledPartyOffset, dwCommentSize, dwCommentOffset, dwDisplaySize, dwDisplayOffset, dwUserUserInfoSize,
		dwUserUserInfoOffset, dwHighLevelCompSize, dwHighLevelCompOffset, dwLowLevelCompSize, dwLowLevelCompOffset,
		dwChargingInfoSize, dwChargingInfoOffset, dwTerminalModesSize, dwTerminalModesOffset, dwDevSpecificSize,
		dwDevSpecificOffset;
} LINECALLINFO;

typedef struct {
	DWORD dwTotalSize, dwNeededSize, dwUsedSize, dwCallState, dwCallStateMode, dwCallPrivilege, dwCallFeatures;
} LINECALLSTATUS;

typedef struct {
	DWORD dwTotalSize, dwNeededSize, dwUsedSize, dwDialableStringSize, dwDialableStringOffset,
		dwDisplayableStringSize, dwDisplayableStringOffset;
} LINETRANSLATEOUTPUT;

#define MAXLINES 16
#define MAXAPPS 8
#define MAXOPEN 16
#define MAXCALLS 32
#define MAXMSGS 256

static struct { char lines[MAXLINES][128]; int nlines; char country[16], area[16], outside[16], farend[512]; } cfg;
typedef struct { DWORD dev, msg, p1, p2, p3; } MSG;
/* Each application's queue: taken from head, handed to the delivery up to claimed, filled at tail. */
static struct { DWORD id; LINECALLBACK cb; MSG msgs[MAXMSGS]; int head, claimed, tail; } apps[MAXAPPS];
static struct { DWORD h, app, dev; } opened[MAXOPEN];
typedef struct { DWORD h, line, dev, app, id, state, origin, connected; char caller[64], callerName[64], called[64]; } CALL;
static CALL calls[MAXCALLS];
static DWORD nextApp = 1, nextLine = 0x100, nextCall = 0x1000, nextRequest = 1, nextCallID = 1;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void trim(char *s)
{
	size_t n = strlen(s);
	while (n && (s[n - 1] == '\n' || s[n - 1] == '\r' || s[n - 1] == ' ')) s[--n] = 0;
}

/* The path of a file beside this library; 0 where that folder cannot be told. */
static int beside(char *path, size_t len, const char *name)
{
	Dl_info info;
	if (!dladdr((void *)beside, &info) || !strrchr(info.dli_fname, '/')) return 0;
	snprintf(path, len, "%.*s/%s", (int)(strrchr(info.dli_fname, '/') - info.dli_fname), info.dli_fname, name);
	return 1;
}

static void readSettings(void)
{
	char path[1024] = "telephony.ini", line[1024];
	const char *env = getenv("TELEPHONY_SETTINGS");
	if (env && *env)
		snprintf(path, sizeof path, "%s", env);
	else
		beside(path, sizeof path, "telephony.ini");
	memset(&cfg, 0, sizeof cfg);
	FILE *f = fopen(path, "r");
	if (!f) return;
	while (fgets(line, sizeof line, f)) {
		trim(line);
		char *v = strchr(line, '=');
		if (line[0] == '#' || !v) continue;
		*v++ = 0;
		if (!strcmp(line, "Lines"))
			for (char *save, *t = strtok_r(v, ";", &save); t && cfg.nlines < MAXLINES; t = strtok_r(NULL, ";", &save))
				snprintf(cfg.lines[cfg.nlines++], 128, "%s", t);
		else if (!strcmp(line, "Country")) snprintf(cfg.country, 16, "%s", v);
		else if (!strcmp(line, "AreaCode")) snprintf(cfg.area, 16, "%s", v);
		else if (!strcmp(line, "OutsideAccess")) snprintf(cfg.outside, 16, "%s", v);
		else if (!strcmp(line, "FarEnd")) snprintf(cfg.farend, 512, "%s", v);
	}
	fclose(f);
	mkdir(cfg.farend, 0777);
}

static void farLog(const char *fmt, ...)
{
	char path[600];
	snprintf(path, sizeof path, "%s/farend.log", cfg.farend);
	FILE *f = fopen(path, "a");
	if (!f) return;
	va_list ap;
	va_start(ap, fmt);
	fputs("TAPI ", f);
	vfprintf(f, fmt, ap);
	fputc('\n', f);
	va_end(ap);
	fclose(f);
}

static int findApp(DWORD app)
{
	for (int i = 0; i < MAXAPPS; i++)
		if (app && apps[i].id == app) return i;
	return -1;
}

/* Under the lock: queues a message for its application; a call state also becomes the call's state. */
static void post(DWORD app, DWORD dev, DWORD msg, DWORD p1, DWORD p2, DWORD p3)
{
	if (msg == LINE_CALLSTATE)
		for (int i = 0; i < MAXCALLS; i++)
			if (calls[i].h == dev) calls[i].state = p1;
	int a = findApp(app);
	if (a < 0 || (apps[a].tail + 1) % MAXMSGS == apps[a].head) return;
	apps[a].msgs[apps[a].tail] = (MSG){ dev, msg, p1, p2, p3 };
	apps[a].tail = (apps[a].tail + 1) % MAXMSGS;
}

static DWORD reply(DWORD app)
{
	DWORD id = nextRequest++;
	post(app, 0, LINE_REPLY, id, 0, 0);
	return id;
}

static CALL *findCall(HANDLE h)
{
	for (int i = 0; i < MAXCALLS; i++)
		if (h && calls[i].h == h) return &calls[i];
	return NULL;
}

static int findOpen(HANDLE h)
{
	for (int i = 0; i < MAXOPEN; i++)
		if (h && opened[i].h == h) return i;
	return -1;
}

static CALL *newCall(int open, DWORD origin)
{
	for (int i = 0; i < MAXCALLS; i++)
		if (!calls[i].h) {
			memset(&calls[i], 0, sizeof(CALL));
			calls[i].h = nextCall++; calls[i].line = opened[open].h; calls[i].dev = opened[open].dev;
			calls[i].app = opened[open].app; calls[i].id = nextCallID++; calls[i].origin = origin;
			return &calls[i];
		}
	return NULL;
}

static const char *party(CALL *c) { return c->origin == ORIGIN_INBOUND ? c->caller : c->called; }

static char *readFile(const char *name, char *buf, size_t len)
{
	char path[600];
	snprintf(path, sizeof path, "%s/%s", cfg.farend, name);
	FILE *f = fopen(path, "r");
	if (!f) return NULL;
	buf[fread(buf, 1, len - 1, f)] = 0;
	fclose(f);
	unlink(path);
	trim(buf);
	return buf;
}

/* Under the lock: the far end rings the most recently opened line, or hangs up the newest call. */
static void watchFarEnd(void)
{
	char buf[64];
	int open = -1;
	for (int i = 0; i < MAXOPEN; i++)
		if (opened[i].h && (open < 0 || opened[i].h > opened[open].h)) open = i;
	if (open < 0) return;
	if (readFile("incoming", buf, sizeof buf)) {
		CALL *c = newCall(open, ORIGIN_INBOUND);
		if (!c) return;
		char *tab = strchr(buf, '\t');
		if (tab) { *tab = 0; snprintf(c->callerName, 64, "%s", tab + 1); }
		snprintf(c->caller, 64, "%s", buf);
		post(c->app, c->line, LINE_APPNEWCALL, 0, c->h, PRIVILEGE_OWNER);
		post(c->app, c->h, LINE_CALLSTATE, OFFERING, 0, PRIVILEGE_OWNER);
		post(c->app, c->h, LINE_CALLINFO, 0x8000, 0, 0);
	}
	if (readFile("hangup", buf, sizeof buf)) {
		CALL *c = NULL;
		for (int i = 0; i < MAXCALLS; i++)
			if (calls[i].h && calls[i].state != IDLE && calls[i].state != DISCONNECTED && (!c || calls[i].h > c->h)) c = &calls[i];
		if (c) post(c->app, c->h, LINE_CALLSTATE, DISCONNECTED, 1, 0);
	}
}

/* Called by Tapi32Events: watches the far end and hands over the application's new messages
 * (their count), or -1 once the application is shut down. */
int tapiPending(DWORD app)
{
	pthread_mutex_lock(&lock);
	int a = findApp(app), n = -1;
	if (a >= 0) {
		watchFarEnd();
		n = (apps[a].tail - apps[a].claimed + MAXMSGS) % MAXMSGS;
		apps[a].claimed = apps[a].tail;
	}
	pthread_mutex_unlock(&lock);
	return n;
}

/* Called by Tapi32Events, on the thread that gets the events: calls back with the oldest handed-over message. */
void tapiDeliver(DWORD app)
{
	pthread_mutex_lock(&lock);
	int a = findApp(app);
	MSG m;
	LINECALLBACK cb = NULL;
	if (a >= 0 && apps[a].head != apps[a].claimed) {
		m = apps[a].msgs[apps[a].head];
		apps[a].head = (apps[a].head + 1) % MAXMSGS;
		cb = apps[a].cb;
	}
	pthread_mutex_unlock(&lock);
	if (cb) cb(m.dev, m.msg, 0, m.p1, m.p2, m.p3);
}

/* Runs Tapi32Events.Start(app) on the calling thread, through the embedding API of the Mono that runs the program. */
static void startDelivery(DWORD app)
{
	char path[1024];
	void *(*domainGet)(void) = dlsym(RTLD_DEFAULT, "mono_domain_get");
	void *(*assemblyOpen)(void *, const char *) = dlsym(RTLD_DEFAULT, "mono_domain_assembly_open");
	void *(*getImage)(void *) = dlsym(RTLD_DEFAULT, "mono_assembly_get_image");
	void *(*classFromName)(void *, const char *, const char *) = dlsym(RTLD_DEFAULT, "mono_class_from_name");
	void *(*getMethod)(void *, const char *, int) = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
	void *(*invoke)(void *, void *, void **, void **) = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
	if (!domainGet || !assemblyOpen || !getImage || !classFromName || !getMethod || !invoke
		|| !beside(path, sizeof path, "Tapi32Events.dll")) return;
	void *assembly = assemblyOpen(domainGet(), path), *klass, *method, *exc = NULL, *args[] = { &app };
	if (assembly && (klass = classFromName(getImage(assembly), "", "Tapi32Events")) && (method = getMethod(klass, "Start", 1)))
		invoke(method, NULL, args, &exc);
}

/* The start of a TAPI variable-size structure: too small, or cleared with its needed size. */
static LONG begin(void *st, size_t fixed)
{
	VARSTRUCT *v = st;
	if (!st) return LINEERR_STRUCTURETOOSMALL;
	if (v->dwTotalSize < fixed) { v->dwNeededSize = fixed; return LINEERR_STRUCTURETOOSMALL; }
	memset((char *)st + sizeof(VARSTRUCT), 0, fixed - sizeof(VARSTRUCT));
	v->dwNeededSize = v->dwUsedSize = fixed;
	return 0;
}

/* Appends a string with its NUL after the fixed part where it fits; it always counts as needed. */
static void put(void *st, DWORD *size, DWORD *offset, const char *s)
{
	VARSTRUCT *v = st;
	DWORD n = strlen(s) + 1;
	if (n == 1) return;
	v->dwNeededSize += n;
	if (v->dwUsedSize + n > v->dwTotalSize) return;
	memcpy((char *)st + v->dwUsedSize, s, n);
	*offset = v->dwUsedSize; *size = n;
	v->dwUsedSize += n;
}

/* The dialing rules: a canonical "+CC (AREA) SUBSCRIBER" becomes dialable; other text stays. */
static void translate(const char *in, char *out, size_t len)
{
	char cc[16] = "", area[16] = "", sub[64] = "";
	int n = 0, k = 0;
	if (sscanf(in, "+%15[0-9] (%15[0-9]) %n", cc, area, &n) != 2 || !n || !in[n]) { snprintf(out, len, "%s", in); return; }
	for (const char *p = in + n; *p && k < 63; p++)
		if ((*p >= '0' && *p <= '9') || *p == '*' || *p == '#') sub[k++] = *p;
	sub[k] = 0;
	if (!k) { snprintf(out, len, "%s", in); return; }
	if (!strcmp(cc, cfg.country) && !strcmp(area, cfg.area)) snprintf(out, len, "%s%s", cfg.outside, sub);
	else if (!strcmp(cc, cfg.country)) snprintf(out, len, "%s0%s%s", cfg.outside, area, sub);
	else snprintf(out, len, "%s00%s%s%s", cfg.outside, cc, area, sub);
}

LONG lineInitializeEx(HANDLE *lphLineApp, HANDLE hInstance, LINECALLBACK cb, const char *appName, DWORD *lpdwNumDevs,
	DWORD *lpdwAPIVersion, void *params)
{
	pthread_mutex_lock(&lock);
	readSettings();
	int i = 0;
	while (i < MAXAPPS && apps[i].id) i++;
	if (i == MAXAPPS) { pthread_mutex_unlock(&lock); return LINEERR_RESOURCEUNAVAIL; }
	apps[i].id = nextApp++; apps[i].cb = cb;
	apps[i].head = apps[i].claimed = apps[i].tail = 0;
	*lphLineApp = apps[i].id;
	*lpdwNumDevs = cfg.nlines;
	pthread_mutex_unlock(&lock);
	startDelivery(*lphLineApp);
	return 0;
}

LONG lineShutdown(HANDLE hLineApp)
{
	int found = 0;
	pthread_mutex_lock(&lock);
	for (int i = 0; i < MAXAPPS; i++)
		if (apps[i].id && apps[i].id == hLineApp) { apps[i].id = 0; found = 1; }
	for (int i = 0; found && i < MAXOPEN; i++)
		if (opened[i].app == hLineApp) opened[i].h = 0;
	for (int i = 0; found && i < MAXCALLS; i++)
		if (calls[i].app == hLineApp) calls[i].h = 0;
	pthread_mutex_unlock(&lock);
	return found ? 0 : LINEERR_INVALAPPHANDLE;
}

LONG lineNegotiateAPIVersion(HANDLE hLineApp, DWORD dev, DWORD low, DWORD high, DWORD *lpdwAPIVersion, DWORD *lpExtensionID)
{
	if (dev >= (DWORD)cfg.nlines) return LINEERR_BADDEVICEID;
	if (low > 0x20002 || high < 0x10003) return LINEERR_INCOMPATIBLEAPIVERSION;
	*lpdwAPIVersion = high < 0x20002 ? high : 0x20002;
	memset(lpExtensionID, 0, 4 * sizeof(DWORD));
	return 0;
}

LONG lineNegotiateExtVersion(HANDLE hLineApp, DWORD dev, DWORD api, DWORD low, DWORD high, DWORD *lpdwExtVersion)
{
	*lpdwExtVersion = 0;
	return dev >= (DWORD)cfg.nlines ? LINEERR_BADDEVICEID : LINEERR_OPERATIONUNAVAIL;
}

LONG lineGetDevCaps(HANDLE hLineApp, DWORD dev, DWORD api, DWORD ext, LINEDEVCAPS *caps)
{
	if (dev >= (DWORD)cfg.nlines) return LINEERR_BADDEVICEID;
	LONG r = begin(caps, sizeof *caps);
	if (r) return r;
	put(caps, &caps->dwProviderInfoSize, &caps->dwProviderInfoOffset, "Telephony stand-in");
	put(caps, &caps->dwSwitchInfoSize, &caps->dwSwitchInfoOffset, "Simulated switch");
	put(caps, &caps->dwLineNameSize, &caps->dwLineNameOffset, cfg.lines[dev]);
	caps->dwPermanentLineID = dev;
	caps->dwStringFormat = 1;
	caps->dwAddressModes = 1;
	caps->dwNumAddresses = 1;
	caps->dwBearerModes = 1;
	caps->dwMediaModes = 4;
	caps->dwMaxNumActiveCalls = 2;
	caps->dwLineFeatures = 8;
	return 0;
}

LONG lineGetAddressCaps(HANDLE hLineApp, DWORD dev, DWORD address, DWORD api, DWORD ext, LINEADDRESSCAPS *caps)
{
	char name[16];
	if (dev >= (DWORD)cfg.nlines) return LINEERR_BADDEVICEID;
	LONG r = begin(caps, sizeof *caps);
	if (r) return r;
	snprintf(name, sizeof name, "%u", 101 + dev);
	put(caps, &caps->dwAddressSize, &caps->dwAddressOffset, name);
	caps->dwLineDeviceID = dev;
	caps->dwCallInfoStates = 0x18000;
	caps->dwCallStates = ALL_STATES;
	caps->dwMaxNumActiveCalls = 2;
	caps->dwCallFeatures = 0x4 | 0x8 | 0x20 | 0x40 | 0x80;
	return 0;
}

LONG lineOpen(HANDLE hLineApp, DWORD dev, HANDLE *lphLine, DWORD api, DWORD ext, HANDLE instance, DWORD privileges,
	DWORD mediaModes, void *params)
{
	LONG r = LINEERR_INVALAPPHANDLE;
	pthread_mutex_lock(&lock);
	for (int a = 0; a < MAXAPPS; a++)
		if (apps[a].id && apps[a].id == hLineApp) {
			r = LINEERR_RESOURCEUNAVAIL;
			if (dev >= (DWORD)cfg.nlines) { r = LINEERR_BADDEVICEID; break; }
			for (int i = 0; i < MAXOPEN; i++)
				if (!opened[i].h) {
					opened[i].h = nextLine++; opened[i].app = hLineApp; opened[i].dev = dev;
					*lphLine = opened[i].h;
					r = 0;
					break;
				}
		}
	pthread_mutex_unlock(&lock);
	return r;
}

LONG lineClose(HANDLE hLine)
{
	pthread_mutex_lock(&lock);
	int i = findOpen(hLine);
	if (i >= 0) opened[i].h = 0;
	for (int c = 0; i >= 0 && c < MAXCALLS; c++)
		if (calls[c].line == hLine) calls[c].h = 0;
	pthread_mutex_unlock(&lock);
	return i >= 0 ? 0 : LINEERR_INVALLINEHANDLE;
}

LONG lineTranslateAddress(HANDLE hLineApp, DWORD dev, DWORD api, const char *in, DWORD card, DWORD options,
	LINETRANSLATEOUTPUT *out)
{
	char dialable[256];
	if (dev >= (DWORD)cfg.nlines) return LINEERR_BADDEVICEID;
	LONG r = begin(out, sizeof *out);
	if (r) return r;
	translate(in, dialable, sizeof dialable);
	put(out, &out->dwDialableStringSize, &out->dwDialableStringOffset, dialable);
	put(out, &out->dwDisplayableStringSize, &out->dwDisplayableStringOffset, dialable);
	return 0;
}

LONG lineMakeCall(HANDLE hLine, HANDLE *lphCall, const char *dest, DWORD countryCode, void *params)
{
	pthread_mutex_lock(&lock);
	int i = findOpen(hLine);
	CALL *c = i < 0 ? NULL : newCall(i, ORIGIN_OUTBOUND);
	LONG r = i < 0 ? LINEERR_INVALLINEHANDLE : !c ? LINEERR_RESOURCEUNAVAIL : 0;
	if (c) {
		snprintf(c->called, 64, "%s", dest ? dest : "");
		*lphCall = c->h;
		farLog("dial %s", c->called);
		r = reply(c->app);
		post(c->app, c->h, LINE_CALLSTATE, DIALTONE, 1, PRIVILEGE_OWNER);
		post(c->app, c->h, LINE_CALLINFO, 0x10000, 0, 0);
		post(c->app, c->h, LINE_CALLSTATE, DIALING, 0, 0);
		post(c->app, c->h, LINE_CALLSTATE, PROCEEDING, 0, 0);
		post(c->app, c->h, LINE_CALLSTATE, CONNECTED, 1, 0);
	}
	pthread_mutex_unlock(&lock);
	return r;
}

/* Digits on a call: a consultation call at dial tone dials them, a connected call sends them. */
LONG lineDial(HANDLE hCall, const char *dest, HANDLE countryCode)
{
	pthread_mutex_lock(&lock);
	CALL *c = findCall(hCall);
	LONG r = !c ? LINEERR_INVALCALLHANDLE : (c->state == DIALTONE || c->state == CONNECTED) ? 0 : LINEERR_INVALCALLSTATE;
	if (!r) {
		r = reply(c->app);
		if (c->state == DIALTONE) {
			snprintf(c->called, 64, "%s", dest);
			farLog("dial %s", dest);
			post(c->app, c->h, LINE_CALLSTATE, DIALING, 0, 0);
			post(c->app, c->h, LINE_CALLSTATE, PROCEEDING, 0, 0);
			post(c->app, c->h, LINE_CALLSTATE, CONNECTED, 1, 0);
		} else
			farLog("digits %s", dest);
	}
	pthread_mutex_unlock(&lock);
	return r;
}

LONG lineAnswer(HANDLE hCall, const char *userUserInfo, DWORD size)
{
	pthread_mutex_lock(&lock);
	CALL *c = findCall(hCall);
	LONG r = !c ? LINEERR_INVALCALLHANDLE : c->state == OFFERING ? 0 : LINEERR_INVALCALLSTATE;
	if (!r) {
		farLog("answer %s", c->caller);
		r = reply(c->app);
		post(c->app, c->h, LINE_CALLSTATE, CONNECTED, 1, 0);
	}
	pthread_mutex_unlock(&lock);
	return r;
}

LONG lineDrop(HANDLE hCall, const char *userUserInfo, DWORD size)
{
	pthread_mutex_lock(&lock);
	CALL *c = findCall(hCall);
	LONG r = !c ? LINEERR_INVALCALLHANDLE : c->state == IDLE ? LINEERR_INVALCALLSTATE : 0;
	if (!r) {
		if (c->state != DISCONNECTED) farLog("hangup %s", party(c));
		r = reply(c->app);
		post(c->app, c->h, LINE_CALLSTATE, IDLE, 0, 0);
	}
	pthread_mutex_unlock(&lock);
	return r;
}

LONG lineDeallocateCall(HANDLE hCall)
{
	pthread_mutex_lock(&lock);
	CALL *c = findCall(hCall);
	LONG r = !c ? LINEERR_INVALCALLHANDLE : c->state == IDLE ? 0 : LINEERR_INVALCALLSTATE;
	if (!r) c->h = 0;
	pthread_mutex_unlock(&lock);
	return r;
}

LONG lineGetCallInfo(HANDLE hCall, LINECALLINFO *info)
{
	pthread_mutex_lock(&lock);
	CALL *c = findCall(hCall);
	LONG r = !c ? LINEERR_INVALCALLHANDLE : begin(info, sizeof *info);
	if (!r) {
		info->hLine = c->line;
		info->dwLineDeviceID = c->dev;
		info->dwBearerMode = 1;
		info->dwMediaMode = 4;
		info->dwCallID = c->id;
		info->dwCallStates = ALL_STATES;
		info->dwOrigin = c->origin;
		info->dwReason = 1;
		info->dwNumOwners = 1;
		if (*c->caller) info->dwCallerIDFlags = PARTYID_ADDRESS | (*c->callerName ? PARTYID_NAME : 0);
		put(info, &info->dwCallerIDSize, &info->dwCallerIDOffset, c->caller);
		put(info, &info->dwCallerIDNameSize, &info->dwCallerIDNameOffset, c->callerName);
		if (*c->called) info->dwCalledIDFlags = PARTYID_ADDRESS;
		put(info, &info->dwCalledIDSize, &info->dwCalledIDOffset, c->called);
		put(info, &info->dwDisplayableAddressSize, &info->dwDisplayableAddressOffset, party(c));
	}
	pthread_mutex_unlock(&lock);
	return r;
}

LONG lineGetCallStatus(HANDLE hCall, LINECALLSTATUS *status)
{
	pthread_mutex_lock(&lock);
	CALL *c = findCall(hCall);
	LONG r = !c ? LINEERR_INVALCALLHANDLE : begin(status, sizeof *status);
	if (!r) {
		status->dwCallState = c->state;
		status->dwCallPrivilege = PRIVILEGE_OWNER;
		status->dwCallFeatures = c->state == OFFERING ? 0x4 : c->state == CONNECTED ? 0x8 | 0x40 | 0x80 : 0x80;
	}
	pthread_mutex_unlock(&lock);
	return r;
}

/* Puts the connected call on hold for transfer and gives a consultation call at dial tone. */
LONG lineSetupTransfer(HANDLE hCall, HANDLE *lphConsultCall, void *params)
{
	pthread_mutex_lock(&lock);
	CALL *c = findCall(hCall), *consult = NULL;
	LONG r = !c ? LINEERR_INVALCALLHANDLE : c->state == CONNECTED ? 0 : LINEERR_INVALCALLSTATE;
	if (!r && !(consult = newCall(findOpen(c->line), ORIGIN_OUTBOUND))) r = LINEERR_RESOURCEUNAVAIL;
	if (!r) {
		*lphConsultCall = consult->h;
		r = reply(c->app);
		post(c->app, c->h, LINE_CALLSTATE, ONHOLDPENDTRANSFER, 0, 0);
		post(c->app, consult->h, LINE_CALLSTATE, DIALTONE, 1, PRIVILEGE_OWNER);
	}
	pthread_mutex_unlock(&lock);
	return r;
}

LONG lineCompleteTransfer(HANDLE hCall, HANDLE hConsultCall, HANDLE *lphConfCall, DWORD mode)
{
	pthread_mutex_lock(&lock);
	CALL *c = findCall(hCall), *consult = findCall(hConsultCall);
	LONG r = !c || !consult ? LINEERR_INVALCALLHANDLE : mode != 1 ? LINEERR_OPERATIONUNAVAIL : 0;
	if (!r) {
		if (lphConfCall) *lphConfCall = 0;
		farLog("transfer %s to %s", party(c), consult->called);
		r = reply(c->app);
		post(c->app, c->h, LINE_CALLSTATE, IDLE, 0, 0);
		post(c->app, consult->h, LINE_CALLSTATE, IDLE, 0, 0);
	}
	pthread_mutex_unlock(&lock);
	return r;
}

LONG lineBlindTransfer(HANDLE hCall, const char *dest, HANDLE countryCode)
{
	pthread_mutex_lock(&lock);
	CALL *c = findCall(hCall);
	LONG r = !c ? LINEERR_INVALCALLHANDLE : c->state == CONNECTED ? 0 : LINEERR_INVALCALLSTATE;
	if (!r) {
		farLog("transfer %s to %s", party(c), dest);
		r = reply(c->app);
		post(c->app, c->h, LINE_CALLSTATE, IDLE, 0, 0);
	}
	pthread_mutex_unlock(&lock);
	return r;
}

LONG lineUncompleteCall(HANDLE hLine, DWORD completionID)
{
	return findOpen(hLine) < 0 ? LINEERR_INVALLINEHANDLE : LINEERR_INVALCOMPLETIONID;
}
