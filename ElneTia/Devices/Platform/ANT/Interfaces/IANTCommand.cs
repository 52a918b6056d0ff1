/*
 * ANT command that can be executed or aborted and signals success or error on streams;
 * ErrorMessage and the nullable ErrorType describe a failure, which is exceeded retries, an error
 * response or a failed send.
 */
using System;
using System.Reactive.Subjects;

namespace ElneTia.Devices.Platform.ANT.Interfaces
{
    public enum AntCommandErrorType
    {
        RetryCountExceeded,
        ResponseError,
        FailedToSend
    }

    public interface IANTCommand
    {
        IObservable<IANTCommand> Success { get; }
        IObservable<IANTCommand> Error { get; }
        string ErrorMessage { get; }
        void Execute();
        void Abort();
        AntCommandErrorType? ErrorType { get; }
    }

}
