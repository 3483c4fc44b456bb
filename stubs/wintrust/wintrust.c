/* Stand-in for Windows' Wintrust.dll: WinVerifyTrust follows WINTRUST_DATA.pFile to the file path
 * and checks the file's Authenticode signature with `osslsigncode verify -in <file>`, adding
 * `-CAfile $WINTRUST_CAFILE` when that variable is set. Returns 0 when the check succeeds, a
 * TRUST_E code otherwise. Mono hands LPTStr strings over as UTF-8. */
#include <stdint.h>
#include <stdlib.h>
#include <sys/wait.h>
#include <fcntl.h>
#include <unistd.h>

#define TRUST_E_PROVIDER_UNKNOWN 0x800B0001u
#define TRUST_E_SUBJECT_NOT_TRUSTED 0x800B0004u
#define WTD_CHOICE_FILE 1

typedef struct
{
    uint32_t cbStruct;
    const char *pcwszFilePath;
    void *hFile;
    void *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct
{
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
    uint32_t dwStateAction;
    void *hWVTStateData;
    void *pwszURLReference;
    uint32_t dwProvFlags;
    uint32_t dwUIContext;
} WINTRUST_DATA;

uint32_t WinVerifyTrust(void *hWnd, void *pgActionID, WINTRUST_DATA *pWVTData)
{
    const char *caFile = getenv("WINTRUST_CAFILE");
    int status;
    pid_t pid;

    if (pWVTData == NULL || pWVTData->dwUnionChoice != WTD_CHOICE_FILE || pWVTData->pFile == NULL || pWVTData->pFile->pcwszFilePath == NULL)
        return TRUST_E_PROVIDER_UNKNOWN;

    pid = fork();
    if (pid == 0)
    {
        int devNull = open("/dev/null", O_WRONLY);
        dup2(devNull, STDOUT_FILENO);
        dup2(devNull, STDERR_FILENO);
        if (caFile != NULL && *caFile != '\0')
            execlp("osslsigncode", "osslsigncode", "verify", "-in", pWVTData->pFile->pcwszFilePath, "-CAfile", caFile, (char *)NULL);
        else
            execlp("osslsigncode", "osslsigncode", "verify", "-in", pWVTData->pFile->pcwszFilePath, (char *)NULL);
        _exit(127);
    }
    if (pid < 0 || waitpid(pid, &status, 0) < 0)
        return TRUST_E_SUBJECT_NOT_TRUSTED;
    return WIFEXITED(status) && WEXITSTATUS(status) == 0 ? 0 : TRUST_E_SUBJECT_NOT_TRUSTED;
}
