/*
 * Stand-in for Windows' user32, which is not here: the two calls the manager makes, built into
 * libuser32.so beside PelsaRix.exe, where Mono looks first for "user32".
 * RegisterWindowMessage gives each distinct name its own id from 0xC000 on, and the same id for the
 * same name; PostMessage reaches no window here and returns 0.
 */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

static char **registered;
static int registered_count;
static pthread_mutex_t registered_lock = PTHREAD_MUTEX_INITIALIZER;

int RegisterWindowMessage(const char *name)
{
    int i;
    int id = 0;
    pthread_mutex_lock(&registered_lock);
    for (i = 0; i < registered_count; i++)
    {
        if (strcmp(registered[i], name) == 0)
        {
            id = 0xC000 + i;
            break;
        }
    }
    if (id == 0)
    {
        char **grown = realloc(registered, (registered_count + 1) * sizeof(char *));
        char *copy = strdup(name);
        if (grown != NULL && copy != NULL)
        {
            registered = grown;
            registered[registered_count] = copy;
            id = 0xC000 + registered_count++;
        }
        else
        {
            free(copy);
        }
    }
    pthread_mutex_unlock(&registered_lock);
    return id;
}

int PostMessage(void *window, int message, void *wParam, void *lParam)
{
    (void)window;
    (void)message;
    (void)wParam;
    (void)lParam;
    return 0;
}
