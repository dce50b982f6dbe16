/* Stand-in for SetupEn.dll, the native setup-dialog library of the devices (Windows only, not
   shipped): every export that JalvaRel.Configuration's DLLEn declares. A dialog export prints
   which dialog was asked for and the first bytes of the setup buffer it got, and answers 1 (OK);
   the setters print what they received. Built by JalvaRel.Configuration's build with gcc. */
#include <stdio.h>
#include <stdint.h>
#include <wchar.h>

typedef void (*FirFilterTapCallback)(int index, double value);

static void show(const char *name, const unsigned char *data)
{
    printf("SetupEn: %s, setup buffer", name);
    if (data)
        printf(" %02X %02X %02X %02X %02X %02X %02X %02X", data[0], data[1], data[2], data[3], data[4], data[5], data[6], data[7]);
    else
        printf(" (none)");
    printf("\n");
    fflush(stdout);
}

int ShowBDMCB(const unsigned char *data)
{
    show("ShowBDMCB", data);
    return 1;
}

void RegisterFIRCallbacks(FirFilterTapCallback callback)
{
    printf("SetupEn: RegisterFIRCallbacks %s\n", callback ? "set" : "cleared");
    fflush(stdout);
}

void SetDeviceId(const unsigned char *data)
{
    uint32_t number = data[0] | data[1] << 8 | data[2] << 16 | (uint32_t)data[3] << 24;
    printf("SetupEn: SetDeviceId number %u, customer %.20s, plant %.20s, object %.20s\n", number, (const char *)data + 4, (const char *)data + 24, (const char *)data + 44);
    fflush(stdout);
}

int ShowLTC2(const unsigned char *data)
{
    show("ShowLTC2", data);
    return 1;
}

int ShowTDMS(const unsigned char *data)
{
    show("ShowTDMS", data);
    return 1;
}

int ShowDiLin(const unsigned char *data)
{
    show("ShowDiLin", data);
    return 1;
}

int ShowM9(const unsigned char *data)
{
    show("ShowM9", data);
    return 1;
}

int ShowMDR(const unsigned char *data)
{
    show("ShowMDR", data);
    return 1;
}

int ShowAR700(const unsigned char *data)
{
    show("ShowAR700", data);
    return 1;
}

void SetMainForm(void *handle)
{
    printf("SetupEn: SetMainForm %p\n", handle);
    fflush(stdout);
}

int SetOpenDialogDir(const uint16_t *path)
{
    printf("SetupEn: SetOpenDialogDir ");
    for (; path && *path; path++)
        putchar(*path < 128 ? *path : '?');
    printf("\n");
    fflush(stdout);
    return 1;
}

void SetAccess(int value)
{
    printf("SetupEn: SetAccess %d\n", value);
    fflush(stdout);
}

int ShowR2200(const unsigned char *data)
{
    show("ShowR2200", data);
    return 1;
}

int ShowIDR10(const unsigned char *data)
{
    show("ShowIDR10", data);
    return 1;
}

int ShowADM(const unsigned char *data)
{
    show("ShowADM", data);
    return 1;
}

int ShowR2200MeasurementSettings(const unsigned char *data)
{
    show("ShowR2200MeasurementSettings", data);
    return 1;
}

int ShowM0(const unsigned char *data)
{
    show("ShowM0", data);
    return 1;
}

int ShowM1(const unsigned char *data)
{
    show("ShowM1", data);
    return 1;
}

int ShowM2(const unsigned char *data)
{
    show("ShowM2", data);
    return 1;
}

int ShowM23(const unsigned char *data)
{
    show("ShowM23", data);
    return 1;
}

int ShowM3(const unsigned char *data)
{
    show("ShowM3", data);
    return 1;
}

int ShowM3F(const unsigned char *data)
{
    show("ShowM3F", data);
    return 1;
}

int ShowM4_505(const unsigned char *data)
{
    show("ShowM4_505", data);
    return 1;
}

int ShowM4_506(const unsigned char *data)
{
    show("ShowM4_506", data);
    return 1;
}

int ShowM5(const unsigned char *data)
{
    show("ShowM5", data);
    return 1;
}

int ShowTAP(const unsigned char *data)
{
    show("ShowTAP", data);
    return 1;
}

int ShowM6(const unsigned char *data)
{
    show("ShowM6", data);
    return 1;
}

int ShowM7(const unsigned char *data)
{
    show("ShowM7", data);
    return 1;
}

int ShowM8(const unsigned char *data)
{
    show("ShowM8", data);
    return 1;
}

int ShowOVM(const unsigned char *data)
{
    show("ShowOVM", data);
    return 1;
}

int ShowM10(const unsigned char *data)
{
    show("ShowM10", data);
    return 1;
}

int ShowCTRelay(const unsigned char *data)
{
    show("ShowCTRelay", data);
    return 1;
}

int ShowTIM3(const unsigned char *data)
{
    show("ShowTIM3", data);
    return 1;
}

int ShowGISDM(const unsigned char *data)
{
    show("ShowGISDM", data);
    return 1;
}

int ShowPDA(const unsigned char *data)
{
    show("ShowPDA", data);
    return 1;
}

int ShowPDAHF(const unsigned char *data)
{
    show("ShowPDAHF", data);
    return 1;
}

int ShowPDA3(const unsigned char *data)
{
    show("ShowPDA3", data);
    return 1;
}

int ShowCDM30(const unsigned char *data)
{
    show("ShowCDM30", data);
    return 1;
}

int ShowCDM15(const unsigned char *data)
{
    show("ShowCDM15", data);
    return 1;
}

int ShowCDM45(const unsigned char *data)
{
    show("ShowCDM45", data);
    return 1;
}

int ShowAllCDMs(const unsigned char *data)
{
    show("ShowAllCDMs", data);
    return 1;
}

int ShowBLE(const unsigned char *data)
{
    show("ShowBLE", data);
    return 1;
}
