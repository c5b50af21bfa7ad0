/*
 * Stand-in for the parts of Windows' kernel32.dll that SageTray P/Invokes, so that it runs
 * under Mono on Linux (reached through the dllmap in src/App.config). It keeps the state that
 * Windows keeps for these calls and logs every call with its arguments on stderr.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define ES_CONTINUOUS 0x80000000u
#define WAIT_OBJECT_0 0u
#define WAIT_TIMEOUT 0x102u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define TIMER_MAGIC 0x54494D52u
/* 100 ns intervals between 1601-01-01 (FILETIME) and 1970-01-01 */
#define FILETIME_UNIX_EPOCH 116444736000000000LL

typedef struct
{
    uint32_t magic;
    pthread_mutex_t lock;
    pthread_cond_t cond;
    int manual_reset;
    int armed;
    int signaled;
    struct timespec due;
} waitable_timer;

/* The execution state belongs to the calling thread, as on Windows. */
static __thread uint32_t t_execution_state = ES_CONTINUOUS;

uint32_t SetThreadExecutionState(uint32_t flags)
{
    uint32_t previous = t_execution_state;
    /* Without ES_CONTINUOUS the call only resets the idle timers once; the state stays. */
    if (flags & ES_CONTINUOUS)
        t_execution_state = flags;
    fprintf(stderr, "[kernel32] SetThreadExecutionState(0x%08X) -> 0x%08X\n", flags, previous);
    return previous;
}

void *GetCurrentProcess(void)
{
    fprintf(stderr, "[kernel32] GetCurrentProcess() -> -1\n");
    return (void *)(intptr_t)-1;
}

int SetProcessWorkingSetSize(void *process, intptr_t minimum, intptr_t maximum)
{
    fprintf(stderr, "[kernel32] SetProcessWorkingSetSize(%p, %ld, %ld) -> 1\n", process, (long)minimum, (long)maximum);
    return 1;
}

void *CreateWaitableTimerW(void *attributes, int manual_reset, const uint16_t *name)
{
    waitable_timer *timer = calloc(1, sizeof(waitable_timer));
    timer->magic = TIMER_MAGIC;
    timer->manual_reset = manual_reset;
    pthread_mutex_init(&timer->lock, NULL);
    pthread_cond_init(&timer->cond, NULL);
    fprintf(stderr, "[kernel32] CreateWaitableTimer(manualReset=%d) -> %p\n", manual_reset, (void *)timer);
    return timer;
}

static waitable_timer *as_timer(void *handle)
{
    waitable_timer *timer = handle;
    return (handle != NULL && handle != (void *)(intptr_t)-1 && timer->magic == TIMER_MAGIC) ? timer : NULL;
}

int SetWaitableTimer(void *handle, const int64_t *due_time, int32_t period, void *completion, void *argument, int resume)
{
    waitable_timer *timer = as_timer(handle);
    if (timer == NULL || due_time == NULL)
        return 0;
    pthread_mutex_lock(&timer->lock);
    if (*due_time < 0)
    {
        /* relative, in 100 ns intervals */
        clock_gettime(CLOCK_REALTIME, &timer->due);
        int64_t ns = (-*due_time) * 100 + timer->due.tv_nsec;
        timer->due.tv_sec += ns / 1000000000LL;
        timer->due.tv_nsec = ns % 1000000000LL;
    }
    else
    {
        /* absolute UTC FILETIME */
        int64_t since_epoch = *due_time - FILETIME_UNIX_EPOCH;
        timer->due.tv_sec = since_epoch / 10000000LL;
        timer->due.tv_nsec = (since_epoch % 10000000LL) * 100;
    }
    timer->armed = 1;
    timer->signaled = 0;
    pthread_cond_broadcast(&timer->cond);
    pthread_mutex_unlock(&timer->lock);
    fprintf(stderr, "[kernel32] SetWaitableTimer(%p, due=%lld, period=%d, resume=%d) -> 1 (fires at unix time %ld)\n",
            handle, (long long)*due_time, period, resume, (long)timer->due.tv_sec);
    return 1;
}

int CancelWaitableTimer(void *handle)
{
    waitable_timer *timer = as_timer(handle);
    fprintf(stderr, "[kernel32] CancelWaitableTimer(%p) -> %d\n", handle, timer != NULL);
    if (timer == NULL)
        return 0;
    pthread_mutex_lock(&timer->lock);
    timer->armed = 0;
    pthread_mutex_unlock(&timer->lock);
    return 1;
}

static int before(const struct timespec *a, const struct timespec *b)
{
    return a->tv_sec < b->tv_sec || (a->tv_sec == b->tv_sec && a->tv_nsec < b->tv_nsec);
}

uint32_t WaitForSingleObject(void *handle, uint32_t milliseconds)
{
    waitable_timer *timer = as_timer(handle);
    if (timer == NULL)
        return WAIT_FAILED;
    struct timespec deadline;
    clock_gettime(CLOCK_REALTIME, &deadline);
    if (milliseconds != INFINITE)
    {
        int64_t ns = (int64_t)milliseconds * 1000000LL + deadline.tv_nsec;
        deadline.tv_sec += ns / 1000000000LL;
        deadline.tv_nsec = ns % 1000000000LL;
    }
    uint32_t result = WAIT_TIMEOUT;
    pthread_mutex_lock(&timer->lock);
    for (;;)
    {
        struct timespec now;
        clock_gettime(CLOCK_REALTIME, &now);
        if (timer->armed && !before(&now, &timer->due))
        {
            timer->armed = 0;
            timer->signaled = 1;
        }
        if (timer->signaled)
        {
            if (!timer->manual_reset)
                timer->signaled = 0;
            result = WAIT_OBJECT_0;
            break;
        }
        if (milliseconds != INFINITE && !before(&now, &deadline))
            break;
        const struct timespec *until = &deadline;
        if (timer->armed && (milliseconds == INFINITE || before(&timer->due, &deadline)))
            until = &timer->due;
        if (milliseconds == INFINITE && !timer->armed)
            pthread_cond_wait(&timer->cond, &timer->lock);
        else
            pthread_cond_timedwait(&timer->cond, &timer->lock, until);
    }
    pthread_mutex_unlock(&timer->lock);
    fprintf(stderr, "[kernel32] WaitForSingleObject(%p, %u) -> 0x%X\n", handle, milliseconds, result);
    return result;
}

int CloseHandle(void *handle)
{
    waitable_timer *timer = as_timer(handle);
    fprintf(stderr, "[kernel32] CloseHandle(%p) -> 1\n", handle);
    if (timer != NULL)
    {
        timer->magic = 0;
        pthread_cond_destroy(&timer->cond);
        pthread_mutex_destroy(&timer->lock);
        free(timer);
    }
    return 1;
}
