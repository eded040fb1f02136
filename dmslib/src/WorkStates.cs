namespace dmslib
{
    // States of a data reader; DMS compares status texts with their names.
    public enum WorkStates { None, Down, Work, Working, Pause, Replay, Real_time_test, CleanHighRate, CleanLowRate, PumpTest }
}
