/*
 * HvDevice.c: a plain stand-in for the camera's native SDK HvDevice.dll, for running and
 * testing this program on Linux. It is not the camera's SDK. gcc builds it into a shared
 * object named HvDevice.dll (see HvDevice.targets), which DllImport("HvDevice.dll") loads.
 *
 * What it does: one simulated camera on the network (found by the search at 127.0.0.1, its
 * IP changeable by MAC or through a handle). The camera keeps its state in one place, which
 * every handle opened to its IP shares: IP info, name, users (admin/admin at first), every
 * int setting, the OSD of streams 0-2, the 16 AGC zones, the parameter XML and the name
 * lists. A setter stores its value and returns 0; a getter answers from the state; any call
 * on a NULL handle fails. Uploading the parameter XML also applies the keys that the getters
 * report (APPLIED below), as a camera applies its parameters. A handle keeps only its
 * streams: a started stream keeps its callback; the MJPEG and H264 streams call it from a
 * worker thread with an empty frame every 40 ms, and a stop joins that worker.
 * Only the functions that ISDKDevice's wrappers call are here.
 */
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef int32_t HRESULT;
#define S_OK 0
#define E_FAIL (-1)

/* The values of ISDKDevice's constants that this stand-in reports. */
#define CONN_TYPE_IMAGE 0xFFFF0001u
#define CONN_TYPE_VIDEO 0xFFFF0002u
#define CONN_STATUS_NORMAL 0xFFFF0401u
#define CONN_STATUS_DISCONN 0xFFFF0402u
#define H264_FLAG_VAIL 0xFFFF0801u
#define MJPEG_FLAG_VAIL 0xFFFF0A01u
#define VIDEO_TYPE_H264_NORMAL_I 0xFFFF0201u
#define IMAGE_TYPE_JPEG_NORMAL 0xFFFF0101u

/* Layouts match the C# structs in src/Seltedex/DeviceSDK. */
#define INFO_LEN 64
typedef struct {
    char szModelVersion[INFO_LEN], szDevType[INFO_LEN], szWorkMode[INFO_LEN], szDevVersion[INFO_LEN],
        szMac[INFO_LEN], szIP[INFO_LEN], szMask[INFO_LEN], szGateway[INFO_LEN], szSN[INFO_LEN],
        szBackupVersion[INFO_LEN], szFPGAVersion[INFO_LEN], szKernelVersion[INFO_LEN],
        szUbootVersion[INFO_LEN], szFirmwareVersion[INFO_LEN], szNetPackageVersion[INFO_LEN];
} CDevBasicInfo;

typedef struct {
    int32_t nCVBSDisplayMode, fAutoJpegCompressEnable, nJpegFileSize, nJpegCompressMaxRate,
        nJpegCompressMinRate, nJpegCompressRate, nH264BitRate;
} CVideoState;

#define OSD_TEXT_LEN 256
typedef struct {
    int32_t fEnable, fTimeStampEnable, nFontSize, nPosX, nPosY, nFontColorR, nFontColorG, nFontColorB;
    char szText[OSD_TEXT_LEN];
} COSDInfo;

typedef struct {
    int32_t nX, nY;
} CHvPoint;

typedef struct {
    int32_t nBrightness, fImageEnhancementEnable, nContrast, nSaturation, fSharpnessEnable, nSharpness,
        fWDREnable, nWDRLevel, fDeNoiseTNFEnable, fDeNoiseSNFEnable, nDeNoiseMode, nDeNoiseLevel,
        f2DDeNoiseEnable, n2DeNoiseStrength, fGammaEnable, nGammaStrength, nColor, nManualShutter,
        nManualGain, nManualGainR, nManualGainG, nManualGainB, fAWBEnable, fAGCEnable, nAGCLightBaseLine,
        nAGCShutterMin, nAGCShutterMax, nAGCGainMin, nAGCGainMax, fACSyncEnable, nACSyncDelay,
        nFilterMode, fDCEnable, fGrayImageEnable, nEnRedLightThreshold, nEdgeEnhance;
} CCameraBasicInfo;

typedef struct {
    int32_t fAGCEnable, nShutter, nGain, fAWBEnable, nGainR, nGainG, nGainB;
} CCameraState;

/* MJPEG and H264 callbacks share this shape: user data, flag, type, width, height, time, data. */
typedef int32_t (*FrameCallback)(void *pUserData, uint32_t dwFlag, uint32_t dwType, uint32_t dwWidth,
                                 uint32_t dwHeight, uint64_t dw64TimeMS, uint8_t *pbData,
                                 uint32_t dwDataLen, const char *szExtInfo);

typedef struct {
    volatile int running;
    int hasWorker;
    pthread_t worker;
    void *callback;
    void *userData;
    uint32_t flag, frameType;
} Stream;

#define MAX_USERS 16
typedef struct {
    char name[64], password[64];
    int32_t authority;
} User;

typedef struct {
    pthread_mutex_t lock; /* guards the IP info, the XML and the name lists */
    CDevBasicInfo info;
    char dns[INFO_LEN], ntpServer[128], devName[128], lastPlate[128];
    User users[MAX_USERS];
    int userCount;
    CCameraBasicInfo camera;
    CVideoState video;
    COSDInfo osd[3];
    int32_t osdPlate[3];
    int32_t agcZone[16];
    int32_t aeScene, awbWorkMode, autoControl, resolution, h264BitRateControl, h264SecondBitRate,
        colorGradation, mjpegOverlay, timeZone, traceRank, ntpEnable, expPluseWidth, f1ioPolarity,
        f1ioType, expioPolarity, expioType, captureAuto, captureShutterEnable, captureShutter,
        captureGainEnable, captureGain, captureSharpenEnable, captureSharpen, resetMode, comCheckPort,
        comCheckEnable, cameraTests, softTriggers, ledTest;
    int32_t time[7];
    CHvPoint mjpegRect[2];
    char *xml, *whiteList, *blackList;
} Device;

/* A handle opened to the camera: only its streams are its own. */
typedef struct {
    Stream mjpeg, h264;
} Handle;

/* ------------------------------------------------------------------ the parameter document */
/* The form SeltedexDevice.XMLToParameter reads: the root's first child holds the SECTIONs. */
#define KEY(name, type, value, more) \
    "<KEY name=\"" name "\"><VALUE type=\"" type "\">" value "</VALUE>" more "<RANK>5</RANK></KEY>"
#define INT(name, value, min, max) KEY(name, "INT", value, "<MIN>" min "</MIN><MAX>" max "</MAX>")
#define FLAG(name, value) INT(name, value, "0", "1")
#define STR(name, value) KEY(name, "STR", value, "")
#define ENUM(name, value, min, max, items) \
    KEY(name, "ENUM", value, "<MIN>" min "</MIN><MAX>" max "</MAX><ENUM>" items "</ENUM>")
#define SECTION(name, body) "<SECTION name=\"" name "\">" body "</SECTION>"
#define OVERLAY(name) SECTION(name, FLAG("Enable", "1") FLAG("DateTime", "1") STR("String", "NULL") \
    INT("Size", "32", "16", "128") INT("X", "0", "0", "1920") INT("Y", "0", "0", "1080") \
    INT("R", "255", "0", "255") INT("G", "255", "0", "255") INT("B", "255", "0", "255"))
#define SERIAL(name) SECTION(name, INT("BaudRate", "9600", "1200", "115200") \
    ENUM("Parity", "0", "0", "2", "0:None;1:Odd;2:Even") ENUM("Stop", "1", "1", "2", "1:1;2:2") \
    ENUM("Databits", "8", "7", "8", "7:7;8:8"))

static const char DEFAULT_XML[] =
    "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ParamDoc><Params>"
    SECTION("System",
        FLAG("AutoGetIP", "0")
        ENUM("Locale", "0", "0", "2", "0:Chinese;2:English")
        SECTION("TcpipCfg", STR("CommIPAddr", "127.0.0.1") STR("CommMask", "255.0.0.0")
            STR("CommGateway", "127.0.0.1")))
    SECTION("CamApp",
        FLAG("AGCEnable", "1") INT("AGCTh", "100", "0", "255")
        INT("AGCShutterLOri", "1000", "100", "30000") INT("AGCShutterHOri", "30000", "100", "30000")
        INT("AGCGainLOri", "10", "0", "480") INT("AGCGainHOri", "480", "0", "480")
        INT("AGCScene", "0", "0", "3") FLAG("AWBEnable", "1")
        INT("Shutter", "2000", "100", "30000") INT("Gain", "100", "0", "480")
        INT("GainR", "100", "0", "255") INT("GainG", "100", "0", "255") INT("GainB", "100", "0", "255")
        ENUM("CVBSMode", "0", "0", "1", "0:PAL;1:NTSC") FLAG("JpegAutoCompressEnable", "0")
        INT("JpegExpectSize", "300", "0", "2048") INT("JpegCompressRate", "80", "1", "100")
        INT("JpegCompressRateHigh", "90", "1", "100") INT("JpegCompressRateLow", "30", "1", "100")
        INT("TargetBitRate", "4096", "512", "16384") INT("TargetBitRateSecond", "1024", "128", "8192")
        INT("AWBWorkMode", "0", "0", "3") FLAG("AutoControlAll", "0")
        ENUM("Resolution", "0", "0", "3", "0:1080P;1:720P;3:540P")
        SECTION("AGCZone", FLAG("AGC1", "1") FLAG("AGC2", "1") FLAG("AGC3", "1") FLAG("AGC4", "1")
            FLAG("AGC5", "1") FLAG("AGC6", "1") FLAG("AGC7", "1") FLAG("AGC8", "1") FLAG("AGC9", "1")
            FLAG("AGC10", "1") FLAG("AGC11", "1") FLAG("AGC12", "1") FLAG("AGC13", "1")
            FLAG("AGC14", "1") FLAG("AGC15", "1") FLAG("AGC16", "1")))
    SECTION("Overlay", OVERLAY("H264") OVERLAY("H264Second") OVERLAY("JPEG"))
    SECTION("HvDsp",
        SECTION("FilterRule", STR("Compaty", "NULL") STR("Replace", "NULL") STR("Leach", "NULL"))
        SECTION("Bluetooth", STR("Name", "CAMERA"))
        SECTION("Identify", STR("StreetName", "NULL")))
    SECTION("Recognize",
        INT("OutputResultMode", "0", "0", "2") INT("BlockTwinsTimeout", "30", "0", "3600")
        FLAG("ProcessFakePlate", "0") FLAG("ReplaceI21", "0") FLAG("ReplaceO20", "0"))
    SECTION("Tracker", SECTION("ALG",
        SECTION("COMMON", FLAG("EnableDebugMode", "0") FLAG("EnableStructureRecog", "0"))
        SECTION("PLATE",
            SECTION("Detect", FLAG("EnablePhoneFakePlateFilter", "0")
                INT("FastOutLineOffSet", "0", "0", "100") FLAG("NoPlateEnable", "0"))
            SECTION("Recog", FLAG("CustomPlateExEnable", "0") FLAG("EnableDBGreenPlate", "0")
                FLAG("EnableDianPlate", "0") FLAG("EnableHKMacao", "0") FLAG("FilterArabicModel", "0")
                FLAG("TransArabic", "0") INT("MinBlockHeight", "10", "0", "100")
                INT("MinPlateWidth", "60", "0", "500") INT("MiniPlateCharLen", "7", "1", "10")
                INT("PlateOutputPriority1", "0", "0", "2") INT("PlateOutputPriority2", "1", "0", "2")
                INT("PlateOutputPriority3", "2", "0", "2") STR("PriorCountry", "NULL")))))
    SECTION("MsCtrl",
        INT("OutPutResultMode", "0", "0", "2") STR("SlaveIP", "0.0.0.0")
        FLAG("fDelayOutPutResult", "0") INT("MisMatchCnt", "3", "0", "100"))
    SECTION("DisPlay", SECTION("LEDDisPlay",
        INT("LedDisPlayColorMode", "0", "0", "3") SERIAL("RS485") SERIAL("RS4852")))
    SECTION("CloudSpace",
        FLAG("IsOpenCloudSpace", "0") INT("ProtocolType", "0", "0", "3") FLAG("IsEnableHttp", "0")
        SECTION("StdPro", STR("WebSocketAddr", "NULL") STR("HttpServerUrl", "NULL"))
        SECTION("FXPro", STR("MQTTAddr", "NULL") INT("MQTTPort", "1883", "1", "65535")
            STR("MQTTUser", "NULL") STR("MQTTPassword", "NULL")))
    SECTION("ExternalHttp",
        FLAG("Enable", "0") STR("PostUrl", "NULL") INT("PostPort", "80", "1", "65535")
        INT("DeviceRegMethod", "0", "0", "1") INT("CometHeartbeatInterval", "30", "1", "3600")
        STR("PushHeartBearUrl", "NULL") FLAG("EnableOfflineDet", "0") FLAG("EnableResultPush", "0")
        STR("PushPlateResultUrl", "NULL") INT("UploadImgMethod", "0", "0", "2")
        FLAG("EnablePortTriggerPush", "0") STR("PortTriggerInfoUrl", "NULL")
        FLAG("EnableSerialDataPush", "0") STR("PushSerialDataUrl", "NULL"))
    SECTION("ExternalMqtt", FLAG("Enable", "0"))
    "</Params></ParamDoc>";

/* ------------------------------------------------------------------ the camera on the network */
#define CAMERA_MAC 0x001A2B3C4D5EULL
static Device g_camera = {
    .lock = PTHREAD_MUTEX_INITIALIZER,
    .info = {"STANDIN-1", "STANDIN", "NORMAL", "1.0.0", "00-1A-2B-3C-4D-5E", "127.0.0.1", "255.0.0.0",
             "127.0.0.1", "SN0000000001", "1.0.0", "1.0", "1.0", "1.0", "1.0.0", "1.0"},
    .devName = "CAMERA-1"};

static void copyText(char *dst, size_t size, const char *src, size_t len)
{
    if (src == NULL)
        len = 0;
    if (len >= size)
        len = size - 1;
    memcpy(dst, src ? src : "", len);
    dst[len] = 0;
}

static void setText(char *dst, size_t size, const char *src)
{
    copyText(dst, size, src, src ? strlen(src) : 0);
}

static char *dupText(const char *src, size_t len)
{
    char *text = malloc(len + 1);
    copyText(text, len + 1, src, len);
    return text;
}

/* Copies src with its 0 into dst of size bytes; 0 when it does not fit. */
static int copyOut(char *dst, int32_t size, const char *src)
{
    size_t len = strlen(src);
    if (dst == NULL || size <= 0 || len >= (size_t)size)
        return 0;
    memcpy(dst, src, len + 1);
    return 1;
}

static void ipToText(char *dst, uint32_t ip)
{
    snprintf(dst, INFO_LEN, "%u.%u.%u.%u", ip >> 24, (ip >> 16) & 255, (ip >> 8) & 255, ip & 255);
}

/* ------------------------------------------------------------------ settings */
static void setDefaults(Device *d)
{
    memset(&d->camera, 0, sizeof d->camera);
    d->camera.fAGCEnable = 1;
    d->camera.nAGCLightBaseLine = 100;
    d->camera.nAGCShutterMin = 1000;
    d->camera.nAGCShutterMax = 30000;
    d->camera.nAGCGainMin = 10;
    d->camera.nAGCGainMax = 480;
    d->camera.fAWBEnable = 1;
    d->camera.nManualShutter = 2000;
    d->camera.nManualGain = 100;
    d->camera.nManualGainR = d->camera.nManualGainG = d->camera.nManualGainB = 100;
    d->video = (CVideoState){0, 0, 300, 90, 30, 80, 4096};
    for (int i = 0; i < 3; i++) {
        d->osd[i] = (COSDInfo){1, 1, 32, 0, 0, 255, 255, 255, ""};
        d->osdPlate[i] = 0;
    }
    for (int i = 0; i < 16; i++)
        d->agcZone[i] = 1;
    d->aeScene = d->awbWorkMode = d->autoControl = d->resolution = d->h264BitRateControl = 0;
    d->h264SecondBitRate = 1024;
    pthread_mutex_lock(&d->lock);
    free(d->xml);
    d->xml = dupText(DEFAULT_XML, strlen(DEFAULT_XML));
    pthread_mutex_unlock(&d->lock);
}

static void setFactoryUsers(Device *d)
{
    memset(d->users, 0, sizeof d->users);
    setText(d->users[0].name, sizeof d->users[0].name, "admin");
    setText(d->users[0].password, sizeof d->users[0].password, "admin");
    d->userCount = 1;
}

static void setNameLists(Device *d, char *white, char *black)
{
    pthread_mutex_lock(&d->lock);
    free(d->whiteList);
    free(d->blackList);
    d->whiteList = white;
    d->blackList = black;
    pthread_mutex_unlock(&d->lock);
}

#define DEV (&g_camera)
#define HANDLE ((Handle *)hHandle)
#define NEED_HANDLE if (hHandle == NULL) return E_FAIL
#define NEED_STREAM if (hHandle == NULL || nStreamId < 0 || nStreamId > 2) return E_FAIL
#define STORE(field, value) { NEED_HANDLE; DEV->field = (value); return S_OK; }

/* Factory settings: the defaults, the first user list and empty name lists. The camera
   starts from them when it is first opened. */
static pthread_once_t g_started = PTHREAD_ONCE_INIT;
static void restoreFactory(void)
{
    setDefaults(&g_camera);
    setFactoryUsers(&g_camera);
    setNameLists(&g_camera, dupText("", 0), dupText("", 0));
}

void *HVAPI_OpenChannel(const char *szIp, const char *szApiVer, int32_t nAddedPortNum)
{
    (void)szApiVer;
    (void)nAddedPortNum;
    pthread_mutex_lock(&g_camera.lock);
    int found = szIp != NULL && strcmp(szIp, g_camera.info.szIP) == 0;
    pthread_mutex_unlock(&g_camera.lock);
    if (!found)
        return NULL;
    pthread_once(&g_started, restoreFactory);
    return calloc(1, sizeof(Handle));
}

/* ------------------------------------------------------------------ users */
static User *findUser(Device *d, const char *name)
{
    for (int i = 0; name != NULL && i < d->userCount; i++)
        if (strcmp(d->users[i].name, name) == 0)
            return &d->users[i];
    return NULL;
}

HRESULT HVAPI_Login(void *hHandle, const char *szUserName, const char *szPassword)
{
    NEED_HANDLE;
    User *u = findUser(DEV, szUserName);
    return u != NULL && szPassword != NULL && strcmp(u->password, szPassword) == 0 ? S_OK : E_FAIL;
}

HRESULT HVAPI_AddUser(void *hHandle, const char *szUserName, const char *szPassword, int32_t nAuthority)
{
    NEED_HANDLE;
    if (szUserName == NULL || findUser(DEV, szUserName) != NULL || DEV->userCount == MAX_USERS)
        return E_FAIL;
    User *u = &DEV->users[DEV->userCount++];
    setText(u->name, sizeof u->name, szUserName);
    setText(u->password, sizeof u->password, szPassword);
    u->authority = nAuthority;
    return S_OK;
}

HRESULT HVAPI_DelUser(void *hHandle, const char *szUserName)
{
    NEED_HANDLE;
    User *u = findUser(DEV, szUserName);
    if (u == NULL)
        return E_FAIL;
    *u = DEV->users[--DEV->userCount];
    return S_OK;
}

HRESULT HVAPI_ModUser(void *hHandle, const char *szUserName, const char *szOldPassword, const char *szNewPassword)
{
    NEED_HANDLE;
    User *u = findUser(DEV, szUserName);
    if (u == NULL || szOldPassword == NULL || strcmp(u->password, szOldPassword) != 0)
        return E_FAIL;
    setText(u->password, sizeof u->password, szNewPassword);
    return S_OK;
}

/* ------------------------------------------------------------------ device info and system */
HRESULT HVAPI_GetDevBasicInfo(void *hHandle, CDevBasicInfo *pbasicInfo)
{
    NEED_HANDLE;
    pthread_mutex_lock(&DEV->lock);
    *pbasicInfo = DEV->info;
    pthread_mutex_unlock(&DEV->lock);
    return S_OK;
}

HRESULT HVAPI_SetIPInfo(void *hHandle, const char *szIP, const char *szMask, const char *szGateWay, const char *szDNS)
{
    NEED_HANDLE;
    pthread_mutex_lock(&DEV->lock);
    setText(DEV->info.szIP, INFO_LEN, szIP);
    setText(DEV->info.szMask, INFO_LEN, szMask);
    setText(DEV->info.szGateway, INFO_LEN, szGateWay);
    setText(DEV->dns, INFO_LEN, szDNS);
    pthread_mutex_unlock(&DEV->lock);
    return S_OK;
}

HRESULT HVAPI_SetCustomizedDevName(void *hHandle, const char *DevName)
{
    NEED_HANDLE;
    setText(DEV->devName, sizeof DEV->devName, DevName);
    return S_OK;
}

/* *DevNameLen gives the buffer's size and comes back as the name's length. */
HRESULT HVAPI_GetCustomizedDevName(void *hHandle, char *DevName, int32_t *DevNameLen)
{
    NEED_HANDLE;
    if (!copyOut(DevName, *DevNameLen, DEV->devName))
        return E_FAIL;
    *DevNameLen = (int32_t)strlen(DEV->devName);
    return S_OK;
}

HRESULT HVAPI_SetNTPServerIP(void *hHandle, const char *ServerName)
{
    NEED_HANDLE;
    setText(DEV->ntpServer, sizeof DEV->ntpServer, ServerName);
    return S_OK;
}

HRESULT HVAPI_SetTime(void *hHandle, int32_t nYear, int32_t nMon, int32_t nDay, int32_t nHour, int32_t nMin,
                      int32_t nSec, int32_t mSec)
{
    NEED_HANDLE;
    int32_t t[7] = {nYear, nMon, nDay, nHour, nMin, nSec, mSec};
    memcpy(DEV->time, t, sizeof t);
    return S_OK;
}

HRESULT HVAPI_SetTimeZone(void *hHandle, int32_t nZoneNum) STORE(timeZone, nZoneNum)
HRESULT HVAPI_SetNTPEnable(void *hHandle, int32_t fEnable) STORE(ntpEnable, fEnable)
HRESULT HVAPI_SetTraceRank(void *hHandle, int32_t nLevel) STORE(traceRank, nLevel)
HRESULT HVAPI_ResetDevice(void *hHandle, int32_t nRetsetMode) STORE(resetMode, nRetsetMode)
HRESULT HVAPI_SetLedTest(void *hHandle, int32_t nOnOff) STORE(ledTest, nOnOff)
HRESULT HVAPI_StartCameraTest(void *hHandle) STORE(cameraTests, DEV->cameraTests + 1)
HRESULT HVAPI_SoftTriggerCapture(void *hHandle) STORE(softTriggers, DEV->softTriggers + 1)

HRESULT HVAPI_SoftTriggerCaptureByPlate(void *hHandle, uint8_t *Plate, int32_t iPlateLen)
{
    NEED_HANDLE;
    copyText(DEV->lastPlate, sizeof DEV->lastPlate, (const char *)Plate, iPlateLen < 0 ? 0 : (size_t)iPlateLen);
    DEV->softTriggers++;
    return S_OK;
}

HRESULT HVAPI_StartCOMCheck(void *hHandle, int32_t nCom, int32_t fEnable)
{
    NEED_HANDLE;
    DEV->comCheckPort = nCom;
    DEV->comCheckEnable = fEnable;
    return S_OK;
}

HRESULT HVAPI_RestoreDefaultParam(void *hHandle)
{
    NEED_HANDLE;
    setDefaults(DEV);
    return S_OK;
}

HRESULT HVAPI_RestoreFactoryParam(void *hHandle)
{
    NEED_HANDLE;
    restoreFactory();
    return S_OK;
}

/* ------------------------------------------------------------------ the parameter XML */
HRESULT HVAPI_GetParamEx(void *hHandle, uint8_t *XMLDoc, int32_t nBufLen, int32_t *nRetLen)
{
    NEED_HANDLE;
    pthread_mutex_lock(&DEV->lock);
    size_t len = strlen(DEV->xml);
    int fits = XMLDoc != NULL && nBufLen > 0 && len < (size_t)nBufLen;
    if (fits) {
        memcpy(XMLDoc, DEV->xml, len + 1);
        *nRetLen = (int32_t)len;
    }
    pthread_mutex_unlock(&DEV->lock);
    return fits ? S_OK : E_FAIL;
}

/* The keys that the getters report, and the field each is kept in: an int, or a text of size bytes. */
typedef struct {
    const char *path;
    size_t at, size;
} Applied;
#define AT(path, field) {path, offsetof(Device, field), 0}
#define ZONE(n) AT("CamApp//AGCZone//AGC" #n, agcZone[n - 1])
#define OSD_KEYS(name, n) AT("Overlay//" name "//Enable", osd[n].fEnable), \
    AT("Overlay//" name "//DateTime", osd[n].fTimeStampEnable), \
    {"Overlay//" name "//String", offsetof(Device, osd[n].szText), OSD_TEXT_LEN}, \
    AT("Overlay//" name "//Size", osd[n].nFontSize), AT("Overlay//" name "//X", osd[n].nPosX), \
    AT("Overlay//" name "//Y", osd[n].nPosY), AT("Overlay//" name "//R", osd[n].nFontColorR), \
    AT("Overlay//" name "//G", osd[n].nFontColorG), AT("Overlay//" name "//B", osd[n].nFontColorB)
static const Applied APPLIED[] = {
    AT("CamApp//AGCEnable", camera.fAGCEnable), AT("CamApp//AGCTh", camera.nAGCLightBaseLine),
    AT("CamApp//AGCShutterLOri", camera.nAGCShutterMin), AT("CamApp//AGCShutterHOri", camera.nAGCShutterMax),
    AT("CamApp//AGCGainLOri", camera.nAGCGainMin), AT("CamApp//AGCGainHOri", camera.nAGCGainMax),
    AT("CamApp//AWBEnable", camera.fAWBEnable), AT("CamApp//Shutter", camera.nManualShutter),
    AT("CamApp//Gain", camera.nManualGain), AT("CamApp//GainR", camera.nManualGainR),
    AT("CamApp//GainG", camera.nManualGainG), AT("CamApp//GainB", camera.nManualGainB),
    AT("CamApp//AGCScene", aeScene), AT("CamApp//CVBSMode", video.nCVBSDisplayMode),
    AT("CamApp//JpegAutoCompressEnable", video.fAutoJpegCompressEnable),
    AT("CamApp//JpegExpectSize", video.nJpegFileSize), AT("CamApp//JpegCompressRate", video.nJpegCompressRate),
    AT("CamApp//JpegCompressRateHigh", video.nJpegCompressMaxRate),
    AT("CamApp//JpegCompressRateLow", video.nJpegCompressMinRate), AT("CamApp//TargetBitRate", video.nH264BitRate),
    AT("CamApp//TargetBitRateSecond", h264SecondBitRate), AT("CamApp//AWBWorkMode", awbWorkMode),
    AT("CamApp//AutoControlAll", autoControl), AT("CamApp//Resolution", resolution),
    ZONE(1), ZONE(2), ZONE(3), ZONE(4), ZONE(5), ZONE(6), ZONE(7), ZONE(8),
    ZONE(9), ZONE(10), ZONE(11), ZONE(12), ZONE(13), ZONE(14), ZONE(15), ZONE(16),
    OSD_KEYS("H264", 0), OSD_KEYS("JPEG", 1), OSD_KEYS("H264Second", 2),
};

/* The VALUE text of the key at path ("A//B//C") in xml, or NULL. Each section is the first of
   its name after its parent's start; a section's own keys stand before its first "</SECTION>",
   as the program writes them. */
static char *findValue(const char *xml, const char *path)
{
    char tag[160];
    const char *p = xml, *name = path;
    for (size_t len; (len = strcspn(name, "/")) < strlen(name); name += len + 2) {
        snprintf(tag, sizeof tag, "<SECTION name=\"%.*s\"", (int)len, name);
        if ((p = strstr(p, tag)) == NULL)
            return NULL;
    }
    snprintf(tag, sizeof tag, "<KEY name=\"%s\"", name);
    const char *key = strstr(p, tag), *sectionEnd = strstr(p, "</SECTION>");
    if (key == NULL || (sectionEnd != NULL && key > sectionEnd))
        return NULL;
    const char *keyEnd = strstr(key, "</KEY>"), *value = strstr(key, "<VALUE"), *valueEnd;
    if (value == NULL || (keyEnd != NULL && value > keyEnd) || (value = strchr(value, '>')) == NULL ||
        (valueEnd = strstr(value, "</VALUE>")) == NULL)
        return NULL;
    return dupText(value + 1, (size_t)(valueEnd - value - 1));
}

HRESULT HVAPI_SetParamEx(void *hHandle, uint8_t *XMLDoc)
{
    NEED_HANDLE;
    if (XMLDoc == NULL)
        return E_FAIL;
    char *xml = dupText((const char *)XMLDoc, strlen((const char *)XMLDoc));
    for (size_t i = 0; i < sizeof APPLIED / sizeof APPLIED[0]; i++) {
        char *value = findValue(xml, APPLIED[i].path);
        char *field = (char *)DEV + APPLIED[i].at;
        if (value != NULL && APPLIED[i].size == 0)
            *(int32_t *)field = atoi(value);
        else if (value != NULL) /* "NULL" is the XML's empty text */
            setText(field, APPLIED[i].size, strcmp(value, "NULL") == 0 ? "" : value);
        free(value);
    }
    pthread_mutex_lock(&DEV->lock);
    free(DEV->xml);
    DEV->xml = xml;
    pthread_mutex_unlock(&DEV->lock);
    return S_OK;
}

/* ------------------------------------------------------------------ camera settings */
HRESULT HVAPI_GetCameraBasicInfo(void *hHandle, CCameraBasicInfo *pCameraBasicInfo)
{
    NEED_HANDLE;
    *pCameraBasicInfo = DEV->camera;
    return S_OK;
}

HRESULT HVAPI_GetCameraState(void *hHandle, CCameraState *pCameraState)
{
    NEED_HANDLE;
    CCameraBasicInfo *c = &DEV->camera;
    *pCameraState = (CCameraState){c->fAGCEnable, c->nManualShutter, c->nManualGain, c->fAWBEnable,
                                   c->nManualGainR, c->nManualGainG, c->nManualGainB};
    return S_OK;
}

HRESULT HVAPI_SetAGCEnable(void *hHandle, int32_t nEnable) STORE(camera.fAGCEnable, nEnable)
HRESULT HVAPI_SetAGCLightBaseLine(void *hHandle, int32_t nLightBaseLine) STORE(camera.nAGCLightBaseLine, nLightBaseLine)
HRESULT HVAPI_SetManualShutter(void *hHandle, int32_t nShutter) STORE(camera.nManualShutter, nShutter)
HRESULT HVAPI_SetManualGain(void *hHandle, int32_t nGain) STORE(camera.nManualGain, nGain)
HRESULT HVAPI_SetAWBEnable(void *hHandle, int32_t nEnable) STORE(camera.fAWBEnable, nEnable)
HRESULT HVAPI_SetImageEnhancementEnable(void *hHandle, int32_t fEnable) STORE(camera.fImageEnhancementEnable, fEnable)
HRESULT HVAPI_SetContrast(void *hHandle, int32_t nContrast) STORE(camera.nContrast, nContrast)
HRESULT HVAPI_SetSaturation(void *hHandle, int32_t nSaturation) STORE(camera.nSaturation, nSaturation)
HRESULT HVAPI_SetEdgeEnhance(void *hHandle, int32_t fEnable) STORE(camera.nEdgeEnhance, fEnable)
HRESULT HVAPI_SetGammaEnable(void *hHandle, int32_t fEnable) STORE(camera.fGammaEnable, fEnable)
HRESULT HVAPI_SetGammaStrength(void *hHandle, int32_t nValue) STORE(camera.nGammaStrength, nValue)
HRESULT HVAPI_SetGrayImageEnable(void *hHandle, int32_t fEnable) STORE(camera.fGrayImageEnable, fEnable)
HRESULT HVAPI_SetWDRLevel(void *hHandle, int32_t nLevel) STORE(camera.nWDRLevel, nLevel)
HRESULT HVAPI_SetDeNoiseMode(void *hHandle, int32_t nMode) STORE(camera.nDeNoiseMode, nMode)
HRESULT HVAPI_SetDeNoiseLevel(void *hHandle, int32_t nLevel) STORE(camera.nDeNoiseLevel, nLevel)
HRESULT HVAPI_SetColorGradation(void *hHandle, int32_t nValue) STORE(colorGradation, nValue)
HRESULT HVAPI_SetAEScene(void *hHandle, int32_t mode) STORE(aeScene, mode)
HRESULT HVAPI_SetAWBWorkMode(void *hHandle, int32_t nEnable) STORE(awbWorkMode, nEnable)
HRESULT HVAPI_SetAutoControlCammeraEnable(void *hHandle, int32_t nEnable) STORE(autoControl, nEnable)
HRESULT HVAPI_SetExpPluseWidth(void *hHandle, int32_t nValue) STORE(expPluseWidth, nValue)
HRESULT HVAPI_SetCaptureAutoParamEnable(void *hHandle, int32_t nEnable) STORE(captureAuto, nEnable)

HRESULT HVAPI_SetAGCParam(void *hHandle, int32_t nShutterMin, int32_t nShutterMax, int32_t nGainMin, int32_t nGainMax)
{
    NEED_HANDLE;
    DEV->camera.nAGCShutterMin = nShutterMin;
    DEV->camera.nAGCShutterMax = nShutterMax;
    DEV->camera.nAGCGainMin = nGainMin;
    DEV->camera.nAGCGainMax = nGainMax;
    return S_OK;
}

HRESULT HVAPI_SetManualRGB(void *hHandle, int32_t nGainR, int32_t nGainG, int32_t nGainB)
{
    NEED_HANDLE;
    DEV->camera.nManualGainR = nGainR;
    DEV->camera.nManualGainG = nGainG;
    DEV->camera.nManualGainB = nGainB;
    return S_OK;
}

HRESULT HVAPI_SetACSync(void *hHandle, int32_t nLevel, uint32_t dw32DelayMS)
{
    NEED_HANDLE;
    DEV->camera.fACSyncEnable = nLevel;
    DEV->camera.nACSyncDelay = (int32_t)dw32DelayMS;
    return S_OK;
}

HRESULT HVAPI_SetF1IO(void *hHandle, int32_t nPolarity, int32_t nType)
{
    NEED_HANDLE;
    DEV->f1ioPolarity = nPolarity;
    DEV->f1ioType = nType;
    return S_OK;
}

HRESULT HVAPI_SetEXPIO(void *hHandle, int32_t nPolarity, int32_t nType)
{
    NEED_HANDLE;
    DEV->expioPolarity = nPolarity;
    DEV->expioType = nType;
    return S_OK;
}

HRESULT HVAPI_SetManualCaptureShutter(void *hHandle, int32_t nEnable, int32_t nShutter)
{
    NEED_HANDLE;
    DEV->captureShutterEnable = nEnable;
    DEV->captureShutter = nShutter;
    return S_OK;
}

HRESULT HVAPI_SetManualCaptureGain(void *hHandle, int32_t nEnable, int32_t nGain)
{
    NEED_HANDLE;
    DEV->captureGainEnable = nEnable;
    DEV->captureGain = nGain;
    return S_OK;
}

HRESULT HVAPI_SetManualCaptureSharpen(void *hHandle, int32_t nEnable, int32_t nSharpen)
{
    NEED_HANDLE;
    DEV->captureSharpenEnable = nEnable;
    DEV->captureSharpen = nSharpen;
    return S_OK;
}

HRESULT HVAPI_GetAGCZone(void *hHandle, int32_t *Zone)
{
    NEED_HANDLE;
    memcpy(Zone, DEV->agcZone, sizeof DEV->agcZone);
    return S_OK;
}

HRESULT HVAPI_SetAGCZone(void *hHandle, int32_t *Zone)
{
    NEED_HANDLE;
    memcpy(DEV->agcZone, Zone, sizeof DEV->agcZone);
    return S_OK;
}

HRESULT HVAPI_GetAEScene(void *hHandle, int32_t *mode)
{
    NEED_HANDLE;
    *mode = DEV->aeScene;
    return S_OK;
}

HRESULT HVAPI_GetAWBWorkMode(void *hHandle, int32_t *nEnable)
{
    NEED_HANDLE;
    *nEnable = DEV->awbWorkMode;
    return S_OK;
}

HRESULT HVAPI_GetAutoControlCammeraEnable(void *hHandle, int32_t *nEnable)
{
    NEED_HANDLE;
    *nEnable = DEV->autoControl;
    return S_OK;
}

/* ------------------------------------------------------------------ video settings */
HRESULT HVAPI_GetVideoState(void *hHandle, CVideoState *pVideoState)
{
    NEED_HANDLE;
    *pVideoState = DEV->video;
    return S_OK;
}

HRESULT HVAPI_SetCVBDisPlayMode(void *hHandle, int32_t nMode) STORE(video.nCVBSDisplayMode, nMode)
HRESULT HVAPI_SetAutoJpegCompressEnable(void *hHandle, int32_t fEnable) STORE(video.fAutoJpegCompressEnable, fEnable)
HRESULT HVAPI_SetJpegCompressRate(void *hHandle, int32_t nJpegCompressRate) STORE(video.nJpegCompressRate, nJpegCompressRate)
HRESULT HVAPI_SetH264BitRate(void *hHandle, int32_t nBitRate) STORE(video.nH264BitRate, nBitRate)
HRESULT HVAPI_SetH264BitRateControl(void *hHandle, int32_t nType) STORE(h264BitRateControl, nType)
HRESULT HVAPI_SetH264SecondBitRate(void *hHandle, int32_t nBitRate) STORE(h264SecondBitRate, nBitRate)
HRESULT HVAPI_SetMJPEGOverlay(void *hHandle, int32_t nEnable) STORE(mjpegOverlay, nEnable)

/* Set takes the codes 0/1/3, Get reports the lines 1080/720/540 (another code as it is). */
HRESULT HVAPI_SetH264Resolution(void *hHandle, int32_t nEnable) STORE(resolution, nEnable)

HRESULT HVAPI_GetH264Resolution(void *hHandle, int32_t *nEnable)
{
    NEED_HANDLE;
    int32_t code = DEV->resolution;
    *nEnable = code == 0 ? 1080 : code == 1 ? 720 : code == 3 ? 540 : code;
    return S_OK;
}

HRESULT HVAPI_GetH264SecondBitRate(void *hHandle, int32_t *nBitRate)
{
    NEED_HANDLE;
    *nBitRate = DEV->h264SecondBitRate;
    return S_OK;
}

HRESULT HVAPI_SetAutoJpegCompressParam(void *hHandle, int32_t nMaxCompressRate, int32_t nMinCompressRate, int32_t nImageSize)
{
    NEED_HANDLE;
    DEV->video.nJpegCompressMaxRate = nMaxCompressRate;
    DEV->video.nJpegCompressMinRate = nMinCompressRate;
    DEV->video.nJpegFileSize = nImageSize;
    return S_OK;
}

HRESULT HVAPI_SetMJPEGRect(void *hHandle, CHvPoint TopLeft, CHvPoint BottomRight)
{
    NEED_HANDLE;
    DEV->mjpegRect[0] = TopLeft;
    DEV->mjpegRect[1] = BottomRight;
    return S_OK;
}

/* ------------------------------------------------------------------ OSD, streams 0 = H264, 1 = MJPEG, 2 = second H264 */
HRESULT HVAPI_GetOSDInfo(void *hHandle, int32_t nStreamId, COSDInfo *pOSDInfo)
{
    NEED_STREAM;
    *pOSDInfo = DEV->osd[nStreamId];
    return S_OK;
}

HRESULT HVAPI_SetOSDEnable(void *hHandle, int32_t nStreamId, int32_t fOSDEnable)
{
    NEED_STREAM;
    DEV->osd[nStreamId].fEnable = fOSDEnable;
    return S_OK;
}

HRESULT HVAPI_SetOSDTimeEnable(void *hHandle, int32_t nStreamId, int32_t Enable)
{
    NEED_STREAM;
    DEV->osd[nStreamId].fTimeStampEnable = Enable;
    return S_OK;
}

HRESULT HVAPI_SetOSDPlateEnable(void *hHandle, int32_t nStreamId, int32_t Enable)
{
    NEED_STREAM;
    DEV->osdPlate[nStreamId] = Enable;
    return S_OK;
}

HRESULT HVAPI_SetOSDPos(void *hHandle, int32_t nStreamId, int32_t nPosX, int32_t nPosY)
{
    NEED_STREAM;
    DEV->osd[nStreamId].nPosX = nPosX;
    DEV->osd[nStreamId].nPosY = nPosY;
    return S_OK;
}

HRESULT HVAPI_SetOSDFont(void *hHandle, int32_t nStreamId, int32_t nFontSize, int32_t nColorR, int32_t nColorG, int32_t nColorB)
{
    NEED_STREAM;
    COSDInfo *o = &DEV->osd[nStreamId];
    o->nFontSize = nFontSize;
    o->nFontColorR = nColorR;
    o->nFontColorG = nColorG;
    o->nFontColorB = nColorB;
    return S_OK;
}

HRESULT HVAPI_SetOSDText(void *hHandle, int32_t nStreamId, uint8_t *szText)
{
    NEED_STREAM;
    setText(DEV->osd[nStreamId].szText, OSD_TEXT_LEN, (const char *)szText);
    return S_OK;
}

/* ------------------------------------------------------------------ streams */
static void *frameWorker(void *arg)
{
    Stream *s = arg;
    struct timespec pause = {0, 40 * 1000 * 1000};
    while (s->running) {
        struct timespec now;
        clock_gettime(CLOCK_REALTIME, &now);
        uint64_t ms = (uint64_t)now.tv_sec * 1000 + (uint64_t)now.tv_nsec / 1000000;
        ((FrameCallback)s->callback)(s->userData, s->flag, s->frameType, 0, 0, ms, NULL, 0, "");
        nanosleep(&pause, NULL);
    }
    return NULL;
}

static HRESULT stopStream(Stream *s)
{
    s->running = 0;
    if (s->hasWorker)
        pthread_join(s->worker, NULL);
    s->hasWorker = 0;
    s->callback = NULL;
    return S_OK;
}

static HRESULT startStream(Stream *s, void *pFunc, void *pUserData, uint32_t flag, uint32_t frameType, int withWorker)
{
    if (pFunc == NULL)
        return E_FAIL;
    stopStream(s);
    s->callback = pFunc;
    s->userData = pUserData;
    s->flag = flag;
    s->frameType = frameType;
    s->running = 1;
    s->hasWorker = withWorker && pthread_create(&s->worker, NULL, frameWorker, s) == 0;
    return S_OK;
}

HRESULT HVAPI_StartRecvMJPEG(void *hHandle, void *pFunc, void *pUserData, int32_t iVideoID, uint32_t dwRecvFlag)
{
    (void)iVideoID;
    (void)dwRecvFlag;
    NEED_HANDLE;
    return startStream(&HANDLE->mjpeg, pFunc, pUserData, MJPEG_FLAG_VAIL, IMAGE_TYPE_JPEG_NORMAL, 1);
}

HRESULT HVAPI_StartRecvH264Video(void *hHandle, void *pFunc, void *pUserData, int32_t iVideoID,
                                 uint64_t dw64BeginTimeMS, uint64_t dw64EndTimeMS, uint32_t dwRecvFlag)
{
    (void)iVideoID;
    (void)dw64BeginTimeMS;
    (void)dw64EndTimeMS;
    (void)dwRecvFlag;
    NEED_HANDLE;
    return startStream(&HANDLE->h264, pFunc, pUserData, H264_FLAG_VAIL, VIDEO_TYPE_H264_NORMAL_I, 1);
}

HRESULT HVAPI_StopRecvMJPEG(void *hHandle)
{
    NEED_HANDLE;
    return stopStream(&HANDLE->mjpeg);
}

HRESULT HVAPI_StopRecvH264Video(void *hHandle)
{
    NEED_HANDLE;
    return stopStream(&HANDLE->h264);
}

HRESULT HVAPI_GetConnStatusEx(void *hHandle, uint32_t nStreamType, uint32_t *pdwConnStatus)
{
    NEED_HANDLE;
    Stream *s = nStreamType == CONN_TYPE_VIDEO ? &HANDLE->h264
              : nStreamType == CONN_TYPE_IMAGE ? &HANDLE->mjpeg : NULL;
    if (s == NULL)
        return E_FAIL;
    *pdwConnStatus = s->running ? CONN_STATUS_NORMAL : CONN_STATUS_DISCONN;
    return S_OK;
}

HRESULT HVAPI_CloseEx(void *hHandle)
{
    NEED_HANDLE;
    stopStream(&HANDLE->mjpeg);
    stopStream(&HANDLE->h264);
    free(HANDLE);
    return S_OK;
}

/* ------------------------------------------------------------------ name lists */
/* A list is entries "PLATE-date" joined by '$', as the program builds it. */

/* The entry of list whose plate (the text before '-') is plate[0..plateLen), or NULL. */
static const char *findEntry(const char *list, const char *plate, size_t plateLen, size_t *entryLen)
{
    for (const char *p = list; *p; ) {
        size_t len = strcspn(p, "$");
        size_t keyLen = strcspn(p, "-$");
        if (keyLen == plateLen && strncmp(p, plate, plateLen) == 0) {
            *entryLen = len;
            return p;
        }
        p += len + (p[len] == '$');
    }
    return NULL;
}

HRESULT HVAPI_InportNameList(void *hHandle, char *szWhiteList, int32_t uWhiteListSize, char *szBlackList, int32_t uBlackListSize)
{
    NEED_HANDLE;
    setNameLists(DEV, dupText(szWhiteList, uWhiteListSize < 0 ? 0 : (size_t)uWhiteListSize),
                 dupText(szBlackList, uBlackListSize < 0 ? 0 : (size_t)uBlackListSize));
    return S_OK;
}

/* *iWhiteListSize and *iBlackListSize give the buffers' sizes and come back as the lists' lengths. */
HRESULT HVAPI_GetNameList(void *hHandle, char *szWhiteList, int32_t *iWhiteListSize, char *szBlackList, int32_t *iBlackListSize)
{
    NEED_HANDLE;
    pthread_mutex_lock(&DEV->lock);
    int ok = copyOut(szWhiteList, *iWhiteListSize, DEV->whiteList) && copyOut(szBlackList, *iBlackListSize, DEV->blackList);
    if (ok) {
        *iWhiteListSize = (int32_t)strlen(DEV->whiteList);
        *iBlackListSize = (int32_t)strlen(DEV->blackList);
    }
    pthread_mutex_unlock(&DEV->lock);
    return ok ? S_OK : E_FAIL;
}

HRESULT HVAPI_AddNameList(void *hHandle, uint8_t *szWhiteList, int32_t uWhiteListSize)
{
    NEED_HANDLE;
    size_t addLen = uWhiteListSize < 0 ? 0 : (size_t)uWhiteListSize;
    pthread_mutex_lock(&DEV->lock);
    size_t oldLen = strlen(DEV->whiteList);
    char *list = malloc(oldLen + addLen + 2);
    memcpy(list, DEV->whiteList, oldLen);
    size_t at = oldLen;
    if (oldLen > 0 && addLen > 0)
        list[at++] = '$';
    copyText(list + at, addLen + 1, (const char *)szWhiteList, addLen);
    free(DEV->whiteList);
    DEV->whiteList = list;
    pthread_mutex_unlock(&DEV->lock);
    return S_OK;
}

/* Removes the entries whose plates are those of the given entries. */
HRESULT HVAPI_DelNameList(void *hHandle, uint8_t *szWhiteList, int32_t uWhiteListSize)
{
    NEED_HANDLE;
    char *remove = dupText((const char *)szWhiteList, uWhiteListSize < 0 ? 0 : (size_t)uWhiteListSize);
    pthread_mutex_lock(&DEV->lock);
    char *list = DEV->whiteList;
    for (const char *p = remove; *p; ) {
        size_t len = strcspn(p, "$"), entryLen;
        char *entry = (char *)findEntry(list, p, strcspn(p, "-$"), &entryLen);
        if (entry != NULL) {
            size_t cut = entryLen + (entry[entryLen] == '$');
            if (entry[entryLen] == 0 && entry > list)
                entry--, cut++; /* the last entry takes the '$' before it */
            memmove(entry, entry + cut, strlen(entry + cut) + 1);
        }
        p += len + (p[len] == '$');
    }
    pthread_mutex_unlock(&DEV->lock);
    free(remove);
    return S_OK;
}

/* The date part of the plate's entry; fails when the plate is not in the white list. */
HRESULT HVAPI_GetNameListAvailablePeriod(void *hHandle, uint8_t *szPlate, int32_t uPlateSize, char *ptrAvailablePeriod,
                                         int32_t uAvailablePeriodSize)
{
    NEED_HANDLE;
    size_t entryLen;
    pthread_mutex_lock(&DEV->lock);
    const char *entry = findEntry(DEV->whiteList, (const char *)szPlate, uPlateSize < 0 ? 0 : (size_t)uPlateSize, &entryLen);
    int ok = 0;
    if (entry != NULL) {
        size_t keyLen = strcspn(entry, "-$");
        size_t dateLen = keyLen < entryLen ? entryLen - keyLen - 1 : 0;
        char *date = dupText(entry + entryLen - dateLen, dateLen);
        ok = copyOut(ptrAvailablePeriod, uAvailablePeriodSize, date);
        free(date);
    }
    pthread_mutex_unlock(&DEV->lock);
    return ok ? S_OK : E_FAIL;
}

/* Page iPage (from 1, 50 rows) of the white list entries whose plate contains Plate, as
   {"total":n,"rows":["plate,0,白名单,date",...]}. */
HRESULT HVAPI_GetCarInfo(void *hHandle, int32_t iPage, uint8_t *Plate, int32_t iPlateLen, char *szCarInfo, int32_t iCarInfoLen)
{
    NEED_HANDLE;
    char *filter = dupText((const char *)Plate, iPlateLen < 0 ? 0 : (size_t)iPlateLen);
    pthread_mutex_lock(&DEV->lock);
    const char *list = DEV->whiteList;
    size_t size = strlen(list) + 50 * 16 + 64, used = 0; /* a row adds 16 bytes to its entry */
    char *rows = malloc(size);
    rows[0] = 0;
    int total = 0;
    for (const char *p = list; *p; ) {
        size_t len = strcspn(p, "$"), keyLen = strcspn(p, "-$");
        char *plate = dupText(p, keyLen);
        if (strstr(plate, filter) != NULL) {
            total++;
            if (total > (iPage - 1) * 50 && total <= iPage * 50) {
                char *date = dupText(keyLen < len ? p + keyLen + 1 : "", keyLen < len ? len - keyLen - 1 : 0);
                used += (size_t)snprintf(rows + used, size - used, "%s\"%s,0,白名单,%s\"", used ? "," : "", plate, date);
                free(date);
            }
        }
        free(plate);
        p += len + (p[len] == '$');
    }
    pthread_mutex_unlock(&DEV->lock);
    char *json = malloc(used + 64);
    sprintf(json, "{\"total\":%d,\"rows\":[%s]}", total, rows);
    int ok = copyOut(szCarInfo, iCarInfoLen, json);
    free(json);
    free(rows);
    free(filter);
    return ok ? S_OK : E_FAIL;
}

/* Nothing sets pass rules through the SDK, so the device holds none. */
HRESULT HVAPI_GetPassRuler(void *hHandle, int32_t iPage, char *szPassRuler, int32_t iPassRulerLen)
{
    (void)iPage;
    NEED_HANDLE;
    return copyOut(szPassRuler, iPassRulerLen, "{\"total\":0,\"rows\":[]}") ? S_OK : E_FAIL;
}

/* ------------------------------------------------------------------ search (no handle) */
HRESULT HVAPI_SearchDeviceEx(CDevBasicInfo *rgDevInfo, int32_t *pnDevCount)
{
    if (rgDevInfo == NULL || pnDevCount == NULL || *pnDevCount < 1)
        return E_FAIL;
    pthread_mutex_lock(&g_camera.lock);
    rgDevInfo[0] = g_camera.info;
    pthread_mutex_unlock(&g_camera.lock);
    *pnDevCount = 1;
    return S_OK;
}

/* Addresses come as numbers with the first octet in the highest byte. */
HRESULT HVAPI_SetIPByMacAddrEx(uint64_t dw64MacAddr, uint32_t dwIP, uint32_t dwMask, uint32_t dwGateway)
{
    if (dw64MacAddr != CAMERA_MAC)
        return E_FAIL;
    pthread_mutex_lock(&g_camera.lock);
    ipToText(g_camera.info.szIP, dwIP);
    ipToText(g_camera.info.szMask, dwMask);
    ipToText(g_camera.info.szGateway, dwGateway);
    pthread_mutex_unlock(&g_camera.lock);
    return S_OK;
}
