/* Windows の winmm.dll のジョイスティック関数 (joyGetNumDevs, joyGetDevCaps, joyGetPosEx) の代役。
 * EC-1 を 1 台だけ模擬する。環境変数 EC1_STATE が指すテキストファイルに
 * コントローラーの生の状態 "dwButtons dwYpos" (10 進数) を書いておくと、呼ばれるたびに読み直す。
 * そのファイルが読める間はジョイスティック 0 が EC-1 で、ほかの ID と読めないときは未接続を返す。
 * Gamepad.cs が受け渡す構造体 (JOYCAPSW, JOYINFOEX) のメモリ配置とエラーコードを守る。
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define JOYERR_NOERROR 0
#define JOYERR_PARMS 165
#define JOYERR_UNPLUGGED 167

/* JOYCAPSW: 16 ビットの ID 2 つ、UTF-16 の 32 文字、uint32 を 19 個、UTF-16 の 32 文字と 260 文字 */
typedef struct
{
    uint16_t wMid;
    uint16_t wPid;
    uint16_t szPname[32];
    uint32_t values[19];
    uint16_t szRegKey[32];
    uint16_t szOEMVxD[260];
} JOYCAPSW;

/* JOYINFOEX: uint32 を 13 個 */
typedef struct
{
    uint32_t dwSize;
    uint32_t dwFlags;
    uint32_t dwXpos;
    uint32_t dwYpos;
    uint32_t dwZpos;
    uint32_t dwRpos;
    uint32_t dwUpos;
    uint32_t dwVpos;
    uint32_t dwButtons;
    uint32_t dwButtonNumber;
    uint32_t dwPOV;
    uint32_t dwReserved1;
    uint32_t dwReserved2;
} JOYINFOEX;

/* EC1_STATE のファイルから状態を読む。読めれば 1 を返す */
static int read_state(uint32_t *buttons, uint32_t *ypos)
{
    const char *path = getenv("EC1_STATE");
    FILE *file;
    int count;

    if (path == NULL || (file = fopen(path, "r")) == NULL)
    {
        return 0;
    }
    count = fscanf(file, "%u %u", buttons, ypos);
    fclose(file);
    return count == 2;
}

/* ジョイスティックドライバーが対応する台数 (Windows と同じく 16) */
uint32_t joyGetNumDevs(void)
{
    return 16;
}

uint32_t joyGetDevCaps(uint32_t id, JOYCAPSW *caps, uint32_t size)
{
    uint32_t buttons, ypos;
    const char *name = "EC-1";
    int i;

    if (caps == NULL || size < sizeof(JOYCAPSW))
    {
        return JOYERR_PARMS;
    }
    if (id != 0 || !read_state(&buttons, &ypos))
    {
        return JOYERR_UNPLUGGED;
    }
    memset(caps, 0, sizeof(JOYCAPSW));
    caps->wMid = 0x2E8A;
    caps->wPid = 0x106D;
    for (i = 0; name[i] != '\0'; i++)
    {
        caps->szPname[i] = (uint16_t)name[i];
    }
    return JOYERR_NOERROR;
}

uint32_t joyGetPosEx(uint32_t id, JOYINFOEX *info)
{
    uint32_t buttons, ypos;

    if (info == NULL)
    {
        return JOYERR_PARMS;
    }
    if (id != 0 || !read_state(&buttons, &ypos))
    {
        return JOYERR_UNPLUGGED;
    }
    info->dwButtons = buttons;
    info->dwYpos = ypos;
    return JOYERR_NOERROR;
}
