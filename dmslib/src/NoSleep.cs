/*
 * Asks Windows to keep the system and display awake, or drops that request, through the kernel32
 * SetThreadExecutionState call; any exception from the call yields false.
 */
using System;
using System.Runtime.InteropServices;

namespace dmslib
{
    public static class NoSleep
    {
        [Flags]
        private enum EXECUTION_STATE : uint { ES_SYSTEM_REQUIRED = 1, ES_DISPLAY_REQUIRED = 2, ES_CONTINUOUS = 0x80000000 }

        [DllImport("kernel32.dll")]
        private static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

        public static bool PreventSleepAndScreenSaver(bool prevent)
        {
            try
            {
                // ES_CONTINUOUS keeps the setting in force until the next call, so passing it
                // alone clears the earlier request.
                EXECUTION_STATE state = prevent ? EXECUTION_STATE.ES_CONTINUOUS | EXECUTION_STATE.ES_SYSTEM_REQUIRED | EXECUTION_STATE.ES_DISPLAY_REQUIRED : EXECUTION_STATE.ES_CONTINUOUS;
                return SetThreadExecutionState(state) != 0;
            }
            catch (Exception) { return false; }
        }
    }
}
