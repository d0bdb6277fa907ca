/* Replacement for Tolk, the screen-reader library that the plugin bundles, written from its
   callers: Debian's espeak-ng stands in for the screen reader. When the environment variable
   TOLK_WAV names a file, espeak-ng writes the speech there instead of playing it. The build makes
   it Tolk.dll, which the plugin embeds as Lethal_Speech_Output.Tolk.dll. */
#include <fcntl.h>
#include <spawn.h>
#include <sys/wait.h>
#include "utf16.h"

extern char **environ;

/* Runs espeak-ng with these arguments, its standard output dropped; nonzero when it succeeded. */
static int RunEspeak(char *const arguments[])
{
    posix_spawn_file_actions_t actions;
    posix_spawn_file_actions_init(&actions);
    posix_spawn_file_actions_addopen(&actions, 1, "/dev/null", O_WRONLY, 0);
    pid_t pid;
    int status = 0;
    int started = posix_spawnp(&pid, "espeak-ng", &actions, NULL, arguments, environ) == 0;
    posix_spawn_file_actions_destroy(&actions);
    return started && waitpid(pid, &status, 0) == pid && WIFEXITED(status) && WEXITSTATUS(status) == 0;
}

void Tolk_Load(void)
{
}

void Tolk_Unload(void)
{
}

/* espeak-ng speaks synchronously, so interrupt has nothing to cut. */
int Tolk_Output(const char16_t *text, int interrupt)
{
    char *utf8 = Utf16ToUtf8(text);
    char *wav = getenv("TOLK_WAV");
    char *toFile[] = { "espeak-ng", "-w", wav, "--", utf8, NULL };
    char *aloud[] = { "espeak-ng", "--", utf8, NULL };
    int result = RunEspeak(wav != NULL ? toFile : aloud);
    free(utf8);
    return result;
}

/* The name of the screen reader, or NULL when espeak-ng cannot be run. */
const char16_t *Tolk_DetectScreenReader(void)
{
    static const char16_t name[] = u"espeak-ng";
    char *version[] = { "espeak-ng", "--version", NULL };
    return RunEspeak(version) ? name : NULL;
}
