using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk.ErrorHandling;

namespace VALRAVIA.RIS.Sdk.ResponseHandling
{
    /// <summary>
    /// Pairs each outgoing request with its reply by conversation id. The waiter and the reply may
    /// arrive in either order, and whichever comes first creates the entry.
    /// </summary>
    internal class ResponseService
    {
        /// <summary>
        /// There is at most one entry per conversation id. A second concurrent waiter on the same
        /// id shares the first waiter's entry.
        /// </summary>
        readonly ConcurrentDictionary<string, WaitingConversation> _WaitHandles = new ConcurrentDictionary<string, WaitingConversation>();

        public T WaitForResponse<T>(string conversationId, int millisecondsTimeout = 15000) where T : class, IMessage
        {
            var waitingForResponse = AddOrUpdateWaitingForResponse(conversationId);

            try
            {
                // The default timeout is 15000 ms, which is 15 seconds.
                if (!waitingForResponse.EventWaitHandle.WaitOne(TimeSpan.FromMilliseconds(millisecondsTimeout)))
                {
                    throw new TimeoutException();
                }

                CheckForExceptionResponseAndThrow(waitingForResponse.Response);
                return ExpectedResponseType<T>(waitingForResponse.Response);
            }
            finally
            {
                // The entry is removed even after a timeout or a thrown error. A reply that
                // arrives later creates a fresh entry that nothing waits on.
                var removed = _WaitHandles.TryRemove(conversationId, out _);
                if (!removed)
                {
                    // An exception thrown here inside finally replaces any exception already
                    // propagating from the try block.
                    throw new RaceInformationServerException("Unable to remove processed EventWaitHandle.");
                }
            }
        }

        public async Task<T> WaitForResponseAsync<T>(string conversationId, int millisecondsTimeout = 15000) where T : class, IMessage
        {
            var waitingForResponse = AddOrUpdateWaitingForResponse(conversationId);

            try
            {
                // The wait cannot be cancelled, so it always ends by a signal or by the timeout.
                if (!await waitingForResponse.EventWaitHandle.WaitOneAsync(millisecondsTimeout, CancellationToken.None).ConfigureAwait(false))
                {
                    throw new TimeoutException();
                }

                CheckForExceptionResponseAndThrow(waitingForResponse.Response);
                return ExpectedResponseType<T>(waitingForResponse.Response);
            }
            finally
            {
                var removed = _WaitHandles.TryRemove(conversationId, out _);
                if (!removed)
                {
                    throw new RaceInformationServerException("Unable to remove processed EventWaitHandle.");
                }
            }
        }

        /// <summary>
        /// A server ExceptionResponse is turned into RaceInformationServerException, carrying the
        /// server's message and code.
        /// </summary>
        private void CheckForExceptionResponseAndThrow(IMessage response)
        {
            if (response is Protocol.v1.ExceptionResponse exceptionResponse)
            {
                throw new RaceInformationServerException(exceptionResponse.Message, exceptionResponse.Code);
            }
        }

        private T ExpectedResponseType<T>(IMessage response)
            where T : class, IMessage
        {
            if (response is null)
            {
                throw new RaceInformationServerException($"Expected a response of type {typeof(T).Name} but received no response.", ErrorCodes.ResponseException.ToString());
            }

            if (response is T)
            {
                return (T) response;
            }

            throw new RaceInformationServerException($"Expected a response of type {typeof(T).Name} but received a response of type {response.GetType().Name}.", ErrorCodes.ResponseException.ToString());
        }

        /// <summary>
        /// Called when a reply is received. If it arrives before anyone waits, the handle is
        /// created already signalled, so the later wait returns at once.
        /// </summary>
        internal void Handle(string conversationId, IMessage message)
        {
            AddOrUpdateWaitingForResponse(conversationId, message);
        }

        private WaitingConversation AddOrUpdateWaitingForResponse(string conversationId, IMessage response = null)
        {
            return _WaitHandles.AddOrUpdate(conversationId, x => new WaitingConversation
            {
                EventWaitHandle = new EventWaitHandle(!(response is null), EventResetMode.AutoReset),
                Response = response
            }, (x, waitingConversation) =>
            {
                // The first reply stored wins. Later replies for the same id only signal the
                // handle again.
                waitingConversation.Response ??= response;
                waitingConversation.EventWaitHandle.Set();
                return waitingConversation;
            });
        }

        class WaitingConversation
        {
            public EventWaitHandle EventWaitHandle { get; set; }
            public IMessage Response { get; set; }
        }
    }
}
