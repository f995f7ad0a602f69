namespace Common
{
    /// <summary>
    /// A procedure with no arguments and no result, run by ExceptionManager.Invoke.
    /// </summary>
    public delegate void ProcedureCallback();
}
