namespace Fury.General
{
    /// <summary>
    /// Callback with no arguments, used by the Manager's events and by queued RPCs.
    /// </summary>
    public delegate void Action();

    /// <summary>
    /// Callback with one argument.
    /// </summary>
    public delegate void Action<T>(T arg);
}
