/* Stand-in for regcount.dll, not it: both entry points of the licence counter refuse
   (return 1), so the Regcount plug-in reports Init as failed. */
#include <stdint.h>

int ProcessInit(uint32_t *pdwPlugPtr, const uint16_t *lpwszRegINI, const uint16_t *lpwszAppDir, const uint16_t *lpwszPlugRegKey)
{
	return 1;
}

int ProcessMain(void *hStopEvt, uint32_t *pdwPlugPtr)
{
	return 1;
}
