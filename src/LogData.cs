/// <summary>
/// One log record, with time, type, message and stack trace all held as strings.
/// </summary>
public struct LogData
{
    public string time;
    public string type;
    public string message;
    public string stackTrace;
}
