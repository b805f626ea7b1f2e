/*
 * Stand-in for the Windows sound volume device (winmm.dll), which can't be had here; built as
 * libwinmm.so beside the assemblies. waveOutSetVolume keeps the level it is given and prints it to
 * stderr; waveOutGetVolume reads it back. Levels hold the left channel in the low word and the
 * right in the high word, each from 0 to 0xFFFF.
 */
#include <stdio.h>

static unsigned int volume = 0xFFFFFFFF;

unsigned int waveOutSetVolume(void *device, unsigned int level)
{
    volume = level;
    fprintf(stderr, "winmm: volume left %u, right %u of 65535\n", level & 0xFFFF, level >> 16);
    return 0;
}

unsigned int waveOutGetVolume(void *device, unsigned int *level)
{
    *level = volume;
    return 0;
}
