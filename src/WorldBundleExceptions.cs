/*
 * ClientOutOfDateException and LogInCancelledException carry no message; the other three pass
 * their error string to Exception as the message.
 */
using System;

public class ClientOutOfDateException : Exception
{
}

public class LogInFailedException : Exception
{
    public LogInFailedException(string error) : base(error)
    {
    }
}

public class LogInCancelledException : Exception
{
    public LogInCancelledException()
    {
    }
}

public class DownloadException : Exception
{
    public DownloadException(string error) : base(error)
    {
    }
}


public class InvalidSaveDataException : Exception
{
    public InvalidSaveDataException(string error) : base(error)
    {
    }
}
