namespace Prirarix
{
    /// <summary>
    /// Tipo de entrada del log; su primera letra encabeza cada linea de prirarix.log.
    /// </summary>
    public enum LogType
    {
        log,
        warning
    }
}
