/*
 * BrimeLorTools.c - stand-in for the board controller's native library
 * BrimeLorTools.dll (the real one talks to an ultrasonic sensor board over a
 * serial port). Written for tests and runs on machines without the board: it
 * simulates the device in memory. No threads, no clock, no random numbers, so
 * every run repeats exactly: one GetDataBuf call stands for 100 ms of data.
 *
 * Build: gcc -shared -fPIC -O2 -Wall -o libBrimeLorTools.so BrimeLorTools.c
 * All exports are cdecl; C# bool arrives as a 4-byte int.
 *
 * Data frame (GetDataBuf), all little-endian int32:
 *   [frameNo, rangeMM, amplitude, ascanCount, ascan[0..ascanCount-1]]
 */
#include <stdio.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

typedef void (*DataCallback)(int sensorid);

/* Parameter ids, result codes, operation types */
#define PARAM_RESET      0
#define PARAM_FWVERSION  1
#define RESULT_OK        0
#define RESULT_FAIL      1
#define OP_INACTIVE      0
#define OP_TXRX          1
#define SENSORIDERROR    99

/* Firmware version 1.11.7 */
#define FW_MAJOR 1
#define FW_MINOR 11
#define FW_BUILD 7
#define FW_VERSION ((FW_MAJOR << 16) | (FW_MINOR << 8) | FW_BUILD)

#define NUM_SENSORS   4
#define REG_SPACE     65536
#define RAW_MAX       4096
#define NUM_THRESH    12          /* 6 pairs (range index, amplitude) */
#define ASCAN_POINTS  64          /* IQ size of the device */
#define FRAME_HEADER  4           /* int32 words before the A-scan */

/* Range step per sample index: 343 m/s * 4000 / 40 kHz = 34.3 -> 34 mm */
#define SOUND_SPEED_M_S   343
#define CARRIER_HZ        40000
#define STEP_MM           (SOUND_SPEED_M_S * 4000 / CARRIER_HZ)
#define POLL_HZ           10      /* the program polls every 100 ms */

/* Scene */
#define STAT_POS_PCT    30
#define MOVE_LO_PCT     10
#define MOVE_HI_PCT     90
#define MOVE_PERIOD     100       /* frames per triangle sweep */
#define STAT_BASE_AMP   6000
#define MOVE_BASE_AMP   4000
#define FALLOFF_MM      200
#define ASCAN_FLOOR     10

/* Defaults for OpenSensorSec */
#define DEFAULT_RATE    100
#define DEFAULT_FSR_MM  2000
#define DEFAULT_MODEL   0

typedef struct {
    int open, rate, fsr, type, model;
    unsigned int frame_no;
    int buf_enabled, buf_running;
    int reject_mm;
    int has_thresh;
    unsigned short thresh[NUM_THRESH];
    int raw_len;
    unsigned char raw[RAW_MAX];
    unsigned char regs[REG_SPACE];
} Sensor;

static int g_init;
static char g_port[256];
static DataCallback g_cb;
static int g_fw_loaded, g_short_range, g_get_ascan;
static Sensor g_s[NUM_SENSORS];

static void reset_device(void)
{
    memset(g_s, 0, sizeof g_s);
    g_fw_loaded = 0;
    g_short_range = g_get_ascan = 0;
}

static int sid_ok(int sid) { return sid >= 0 && sid < NUM_SENSORS; }
static int open_ok(int sid) { return g_init && sid_ok(sid) && g_s[sid].open; }

static void put_le32(unsigned char *p, int v)
{
    unsigned int u = (unsigned int)v;
    p[0] = u & 0xFF; p[1] = (u >> 8) & 0xFF;
    p[2] = (u >> 16) & 0xFF; p[3] = (u >> 24) & 0xFF;
}

static int echo_amp(int base, long long r) { return (int)(base * (long long)FALLOFF_MM / (r + FALLOFF_MM)); }

/* Threshold of the first pair whose range index >= idx; 0 if none. */
static int threshold_for(const Sensor *s, long long idx)
{
    int i;
    if (!s->has_thresh) return 0;
    for (i = 0; i < NUM_THRESH; i += 2)
        if (s->thresh[i] >= idx) return s->thresh[i + 1];
    return 0;
}

/* Writes one frame at p, returns its size in bytes. */
static int make_frame(const Sensor *s, unsigned int fno, unsigned char *p)
{
    long long fsr = s->fsr, r[2];
    int amp[2], present[2], det[2], i, best = -1;
    int n_ascan = g_get_ascan ? ASCAN_POINTS : 0;
    unsigned int ph = fno % MOVE_PERIOD, half = MOVE_PERIOD / 2;
    unsigned int t = ph < half ? ph : MOVE_PERIOD - ph;        /* 0..half */
    long long lo = fsr * MOVE_LO_PCT / 100, hi = fsr * MOVE_HI_PCT / 100;

    r[0] = fsr * STAT_POS_PCT / 100;                            /* stationary */
    r[1] = lo + (hi - lo) * t / half;                           /* moving */
    amp[0] = echo_amp(STAT_BASE_AMP, r[0]);
    amp[1] = echo_amp(MOVE_BASE_AMP, r[1]);
    present[0] = !(s->reject_mm > 0 && r[0] <= s->reject_mm);
    present[1] = 1;
    for (i = 0; i < 2; i++) {
        det[i] = present[i] && r[i] <= fsr && amp[i] >= threshold_for(s, r[i] / STEP_MM);
        if (det[i] && (best < 0 || r[i] < r[best])) best = i;
    }
    put_le32(p, (int)fno);
    put_le32(p + 4, best < 0 ? 0 : (int)r[best]);
    put_le32(p + 8, best < 0 ? 0 : amp[best]);
    put_le32(p + 12, n_ascan);
    for (i = 0; i < n_ascan; i++) {
        int k, v = ASCAN_FLOOR;
        for (k = 0; k < 2; k++) {
            long long b;
            if (!present[k] || r[k] > fsr) continue;
            b = r[k] * ASCAN_POINTS / fsr;
            if (b >= ASCAN_POINTS) b = ASCAN_POINTS - 1;
            if (b == i) v += amp[k];
        }
        put_le32(p + 4 * (FRAME_HEADER + i), v);
    }
    return 4 * (FRAME_HEADER + n_ascan);
}

/* ---- exports ---- */

EXPORT int Init(const char *comport, int baudrate, int stdoutmode, const char *pipename, DataCallback cb)
{
    (void)baudrate; (void)stdoutmode; (void)pipename;
    if (comport == NULL || comport[0] == '\0') return RESULT_FAIL;
    reset_device();
    snprintf(g_port, sizeof g_port, "%s", comport);
    g_cb = cb;
    g_init = 1;
    return RESULT_OK;
}

EXPORT int Finit(void) { g_init = 0; return RESULT_OK; }

EXPORT int Set(int paramid, int value)
{
    (void)value;
    if (!g_init || paramid != PARAM_RESET) return RESULT_FAIL;
    reset_device();
    return RESULT_OK;
}

EXPORT int Get(int paramid)
{
    if (!g_init || paramid != PARAM_FWVERSION) return -1;
    return FW_VERSION;
}

EXPORT int WriteReg(int sid, int address, int value)
{
    if (!g_init || !sid_ok(sid) || address < 0 || address >= REG_SPACE) return RESULT_FAIL;
    g_s[sid].regs[address] = (unsigned char)(value & 0xFF);
    return RESULT_OK;
}

EXPORT int ReadReg(int sid, int address)
{
    if (!g_init || !sid_ok(sid) || address < 0 || address >= REG_SPACE) return -1;
    return g_s[sid].regs[address];
}

EXPORT int ReadRegData(int sid, int address, int size, unsigned char *data)
{
    if (!g_init || !sid_ok(sid) || address < 0 || size < 0 || address > REG_SPACE - size
        || (size > 0 && data == NULL)) return RESULT_FAIL;
    if (size > 0) memcpy(data, g_s[sid].regs + address, (size_t)size);
    return RESULT_OK;
}

EXPORT int WriteRawData(int sid, int size, unsigned char *data)
{
    Sensor *s;
    if (!g_init || !sid_ok(sid) || size < 0 || (size > 0 && data == NULL)) return RESULT_FAIL;
    s = &g_s[sid];
    s->raw_len = size < RAW_MAX ? size : RAW_MAX;
    memset(s->raw, 0, sizeof s->raw);
    if (s->raw_len > 0) memcpy(s->raw, data, (size_t)s->raw_len);
    return RESULT_OK;
}

EXPORT int ReadRawData(int sid, int size, unsigned char *data)
{
    if (!g_init || !sid_ok(sid) || size < 0 || size > RAW_MAX || (size > 0 && data == NULL))
        return RESULT_FAIL;
    if (size > 0) memcpy(data, g_s[sid].raw, (size_t)size);  /* zeros beyond raw_len */
    return RESULT_OK;
}

EXPORT int LoadSensorFirmwareDetail(unsigned char *sf, int size, int address, int shortRange, int getAscan, int STR201)
{
    (void)sf; (void)address; (void)STR201;
    if (!g_init || size < 0) return RESULT_FAIL;
    g_short_range = shortRange != 0;   /* FSR is used as given either way */
    g_get_ascan = getAscan != 0;
    return RESULT_OK;
}

EXPORT int LoadSensorFirmware(unsigned char *sf, int size)
{
    if (!g_init || sf == NULL || size <= 0) return RESULT_FAIL;
    g_fw_loaded = 1;
    return RESULT_OK;
}

static int open_sensor(int sid, int rate, int fsr, int type, int model)
{
    Sensor *s = &g_s[sid];
    s->open = 1; s->rate = rate; s->fsr = fsr; s->type = type; s->model = model;
    s->frame_no = 0;
    s->buf_enabled = s->buf_running = 0;
    return sid;
}

EXPORT int OpenSensor(int sid, int samplingRate, int range, int operationType, int sensorModel)
{
    if (!g_init || !g_fw_loaded || !sid_ok(sid) || operationType == OP_INACTIVE
        || range <= 0 || samplingRate <= 0) return SENSORIDERROR;
    return open_sensor(sid, samplingRate, range, operationType, sensorModel);
}

EXPORT int OpenSensorSec(int intrfaceid, int intoptions, int options, int options1)
{
    (void)intrfaceid; (void)intoptions; (void)options1;
    if (!g_init || !g_fw_loaded) return SENSORIDERROR;
    return open_sensor(options & 0x3, DEFAULT_RATE, DEFAULT_FSR_MM, OP_TXRX, DEFAULT_MODEL);
}

EXPORT int CloseSensor(int sid)
{
    if (!open_ok(sid)) return RESULT_FAIL;
    g_s[sid].open = 0;
    g_s[sid].buf_enabled = g_s[sid].buf_running = 0;
    return RESULT_OK;
}

EXPORT int SetStationaryTargetReject(int sid, int range)
{
    if (!g_init || !sid_ok(sid) || range < 0) return RESULT_FAIL;
    g_s[sid].reject_mm = range;
    return RESULT_OK;
}

EXPORT int setThresholds(int sid, unsigned short *t)
{
    if (!g_init || !sid_ok(sid) || t == NULL) return RESULT_FAIL;
    memcpy(g_s[sid].thresh, t, sizeof g_s[sid].thresh);
    g_s[sid].has_thresh = 1;
    return RESULT_OK;
}

EXPORT int EnableDataBuf(int sid, int intregaddr, int intregdata, int buffersize, int size, unsigned char *data)
{
    (void)intregaddr; (void)intregdata; (void)buffersize; (void)size; (void)data;
    if (!open_ok(sid)) return RESULT_FAIL;
    g_s[sid].buf_enabled = g_s[sid].buf_running = 1;
    return RESULT_OK;
}

EXPORT int DisableDataBuf(int sid)
{
    if (!open_ok(sid)) return RESULT_FAIL;
    g_s[sid].buf_running = 0;
    return RESULT_OK;
}

EXPORT int ResumeDataBuf(int sid)
{
    if (!open_ok(sid) || !g_s[sid].buf_enabled) return RESULT_FAIL;
    g_s[sid].buf_running = 1;
    return RESULT_OK;
}

/* Returns the number of bytes filled. Frames that do not fit are dropped
 * (their frame numbers are skipped) and the callback reports the overflow. */
EXPORT int GetDataBuf(int sid, int size, unsigned char *data)
{
    Sensor *s;
    int due, fsize, fit, n, i, used = 0;
    if (!open_ok(sid) || size < 0 || data == NULL) return 0;
    s = &g_s[sid];
    if (!s->buf_enabled || !s->buf_running) return 0;
    due = s->rate / POLL_HZ;
    if (due < 1) due = 1;
    fsize = 4 * (FRAME_HEADER + (g_get_ascan ? ASCAN_POINTS : 0));
    fit = size / fsize;
    n = due < fit ? due : fit;
    for (i = 0; i < n; i++)
        used += make_frame(s, s->frame_no + (unsigned int)i, data + used);
    s->frame_no += (unsigned int)due;
    if (n < due && g_cb != NULL) g_cb(sid);
    return used;
}

EXPORT int GetSensorInfo(int sid, int size, unsigned char *data)
{
    char txt[160];
    int len;
    const Sensor *s;
    if (!g_init || !sid_ok(sid) || size <= 0 || data == NULL) return 0;
    s = &g_s[sid];
    len = snprintf(txt, sizeof txt, "sensor=%d;model=%d;fsr=%d;rate=%d;type=%d;open=%d;buf=%d;ascan=%d;short=%d",
                   sid, s->model, s->fsr, s->rate, s->type, s->open, s->buf_running,
                   g_get_ascan ? ASCAN_POINTS : 0, g_short_range);
    if (len < 0) return 0;
    if (len > size) len = size;
    memcpy(data, txt, (size_t)len);
    return len;
}

EXPORT int EnumerateDevices(unsigned char *data, int size)
{
    if (data == NULL || size <= 0) return RESULT_FAIL;
    if (!g_init) { data[0] = 0; return RESULT_OK; }
    snprintf((char *)data, (size_t)size, "%s;", g_port);
    return RESULT_OK;
}

EXPORT int ReadPower(int sid, unsigned char *iddio, unsigned char *pd, unsigned char *iddcombo,
                     unsigned char *iddxl, unsigned char *iddg)
{
    int i, nopen = 0, nrun = 0, vio, vpd, vxl, vg;
    if (!g_init || !sid_ok(sid)) return RESULT_FAIL;
    for (i = 0; i < NUM_SENSORS; i++) {
        nopen += g_s[i].open;
        nrun += g_s[i].open && g_s[i].buf_running;
    }
    vio = 120 + 35 * nopen;
    vpd = 40 * nrun;
    vxl = 15 + (g_fw_loaded ? 25 : 0);
    vg = 5 + (g_get_ascan ? 10 : 0) + 3 * nrun;
    if (iddio) put_le32(iddio, vio);
    if (pd) put_le32(pd, vpd);
    if (iddcombo) put_le32(iddcombo, vio + vpd);
    if (iddxl) put_le32(iddxl, vxl);
    if (iddg) put_le32(iddg, vg);
    return RESULT_OK;
}
