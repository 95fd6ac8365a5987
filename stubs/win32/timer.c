/*
 * Stand-in for Windows: kernel32's waitable timers. Each timer keeps its state (due time, period,
 * completion routine); a thread of its own waits for the due time and then starts the
 * completion routine on a new thread, where Windows would queue it as an APC to the thread that
 * set the timer. A named timer is one object for every CreateWaitableTimer of that name until
 * its last handle is closed. Nothing here can wake a suspended machine. See win32.h.
 */
#include "win32.h"

#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef void (WINAPI *PTIMERAPCROUTINE)(void *lpArgToCompletionRoutine, DWORD dwTimerLowValue,
	DWORD dwTimerHighValue);

typedef struct wtimer
{
	struct wtimer *next;
	char *name;
	int refs;
	BOOL armed;
	BOOL closing;
	BOOL has_thread;
	int64_t due;			/* FILETIME of the next expiry */
	LONG period;			/* milliseconds, 0 for once */
	PTIMERAPCROUTINE routine;
	void *arg;
	pthread_cond_t cond;
} wtimer;

static pthread_mutex_t timers_lock = PTHREAD_MUTEX_INITIALIZER;
static wtimer *timers;

/* The open timer of the handle, or NULL; call with timers_lock held. */
static wtimer *find_timer(HANDLE h)
{
	wtimer *t;
	for (t = timers; t != NULL && t != h; t = t->next)
		;
	return t;
}

static void free_timer(wtimer *t)
{
	pthread_cond_destroy(&t->cond);
	free(t->name);
	free(t);
}

typedef struct
{
	PTIMERAPCROUTINE routine;
	void *arg;
	int64_t when;
} routine_call;

static void *routine_thread(void *p)
{
	routine_call call = *(routine_call *)p;
	free(p);
	call.routine(call.arg, (DWORD)call.when, (DWORD)((uint64_t)call.when >> 32));
	return NULL;
}

/* The completion routine runs on a thread of its own that ends with it: Mono takes a native
 * thread that calls into the program for one of its own, and waits for it at exit while it lives. */
static void run_routine(PTIMERAPCROUTINE routine, void *arg, int64_t when)
{
	pthread_t thread;
	routine_call *call = malloc(sizeof(routine_call));
	if (call == NULL)
		return;
	call->routine = routine;
	call->arg = arg;
	call->when = when;
	if (pthread_create(&thread, NULL, routine_thread, call) == 0)
		pthread_detach(thread);
	else
		free(call);
}

static void *timer_thread(void *p)
{
	wtimer *t = p;
	pthread_mutex_lock(&timers_lock);
	while (!t->closing)
	{
		int64_t now = win32_filetime_now();
		if (!t->armed)
			pthread_cond_wait(&t->cond, &timers_lock);
		else if (now < t->due)
		{
			int64_t unix100ns = t->due - 116444736000000000LL;
			struct timespec ts = { unix100ns / 10000000LL, (unix100ns % 10000000LL) * 100 };
			pthread_cond_timedwait(&t->cond, &timers_lock, &ts);
		}
		else
		{
			PTIMERAPCROUTINE routine = t->routine;
			void *arg = t->arg;
			if (t->period > 0)
				t->due += (int64_t)t->period * 10000;
			else
				t->armed = FALSE;
			if (routine != NULL)
				run_routine(routine, arg, now);
		}
	}
	pthread_mutex_unlock(&timers_lock);
	free_timer(t);
	return NULL;
}

EXPORT HANDLE WINAPI CreateWaitableTimerA(void *lpTimerAttributes, BOOL bManualReset,
	const char *lpTimerName)
{
	wtimer *t;
	pthread_mutex_lock(&timers_lock);
	for (t = timers; lpTimerName != NULL && t != NULL; t = t->next)
		if (t->name != NULL && strcmp(t->name, lpTimerName) == 0)
		{
			t->refs++;
			pthread_mutex_unlock(&timers_lock);
			win32_set_last_error(ERROR_ALREADY_EXISTS);
			return t;
		}
	t = calloc(1, sizeof(wtimer));
	if (t == NULL || (lpTimerName != NULL && (t->name = strdup(lpTimerName)) == NULL))
	{
		free(t);
		pthread_mutex_unlock(&timers_lock);
		win32_set_last_error(ERROR_NOT_ENOUGH_MEMORY);
		return NULL;
	}
	t->refs = 1;
	pthread_cond_init(&t->cond, NULL);
	t->next = timers;
	timers = t;
	pthread_mutex_unlock(&timers_lock);
	win32_set_last_error(ERROR_SUCCESS);
	return t;
}

/* A positive due time is an absolute FILETIME (UTC), a negative one is relative, in 100 ns. */
EXPORT BOOL WINAPI SetWaitableTimer(HANDLE hTimer, const int64_t *lpDueTime, LONG lPeriod,
	PTIMERAPCROUTINE pfnCompletionRoutine, void *lpArgToCompletionRoutine, BOOL fResume)
{
	wtimer *t;
	pthread_t thread;
	pthread_mutex_lock(&timers_lock);
	t = find_timer(hTimer);
	if (t == NULL || lPeriod < 0)
	{
		pthread_mutex_unlock(&timers_lock);
		win32_set_last_error(t == NULL ? ERROR_INVALID_HANDLE : ERROR_INVALID_PARAMETER);
		return FALSE;
	}
	if (!t->has_thread)
	{
		if (pthread_create(&thread, NULL, timer_thread, t) != 0)
		{
			pthread_mutex_unlock(&timers_lock);
			win32_set_last_error(ERROR_NOT_ENOUGH_MEMORY);
			return FALSE;
		}
		pthread_detach(thread);
		t->has_thread = TRUE;
	}
	t->due = *lpDueTime < 0 ? win32_filetime_now() - *lpDueTime : *lpDueTime;
	t->period = lPeriod;
	t->routine = pfnCompletionRoutine;
	t->arg = lpArgToCompletionRoutine;
	t->armed = TRUE;
	pthread_cond_signal(&t->cond);
	pthread_mutex_unlock(&timers_lock);
	/* As Windows does on a system that cannot resume from suspend: the timer is set all the same. */
	if (fResume)
		win32_set_last_error(ERROR_NOT_SUPPORTED);
	return TRUE;
}

/* Stops a pending timer. */
EXPORT BOOL WINAPI CancelWaitableTimer(HANDLE hTimer)
{
	wtimer *t;
	pthread_mutex_lock(&timers_lock);
	t = find_timer(hTimer);
	if (t != NULL)
	{
		t->armed = FALSE;
		pthread_cond_signal(&t->cond);
	}
	pthread_mutex_unlock(&timers_lock);
	if (t == NULL)
		win32_set_last_error(ERROR_INVALID_HANDLE);
	return t != NULL;
}

/* Timers are the only kernel objects handed out here. The last close of a timer ends it. */
EXPORT BOOL WINAPI CloseHandle(HANDLE hObject)
{
	wtimer *t, **link;
	pthread_mutex_lock(&timers_lock);
	t = find_timer(hObject);
	if (t == NULL)
	{
		pthread_mutex_unlock(&timers_lock);
		win32_set_last_error(ERROR_INVALID_HANDLE);
		return FALSE;
	}
	if (--t->refs > 0)
		t = NULL;
	else
	{
		for (link = &timers; *link != t; link = &(*link)->next)
			;
		*link = t->next;
		/* A timer that has a thread is freed by it once the thread sees this. */
		t->closing = TRUE;
		pthread_cond_signal(&t->cond);
		if (t->has_thread)
			t = NULL;
	}
	pthread_mutex_unlock(&timers_lock);
	if (t != NULL)
		free_timer(t);
	return TRUE;
}
