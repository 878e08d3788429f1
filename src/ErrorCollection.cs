/*
 * Holds id and message pairs in one static list shared by the whole program.
 */
using System.Collections.Generic;
public class ErrorInfo
{
    public int id;
    public string error;
    public ErrorInfo(int id, string error)
    {
        this.id = id;
        this.error = error;
    }
}
public class ErrorCollection
{
    public static List<ErrorInfo> ErrorList = new List<ErrorInfo>();
}
