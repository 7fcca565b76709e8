/*
 * Pairs replies with their requests by conversation id. Each id maps to a WaitingConversation
 * whose TaskCompletionSource is created by whichever arrives first, the waiter or Handle
 * delivering the reply, so the order of request and reply does not matter. The wait methods block
 * or await up to a timeout, 15000 ms by default. They turn a protocol ExceptionResponse into a
 * RaceInformationServerException carrying its code, and otherwise return the reply cast to T, or
 * throw when it is missing or of another type. The entry is removed when the wait ends, whether by
 * success, timeout or error.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Google.Protobuf;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk.ErrorHandling;

namespace VALRAVIA.RIS.Sdk.ResponseHandling
{
    internal class ResponseService
    {
        readonly ConcurrentDictionary<string, WaitingConversation> _WaitingConversations = new ConcurrentDictionary<string, WaitingConversation>();

        /// <summary>
        /// Blocks the calling thread until the reply is set or the timeout passes, then throws
        /// TimeoutException in the latter case.
        /// </summary>
        public T WaitForResponse<T>(string conversationId, int millisecondsTimeout = 15000) where T : class, IMessage
        {
            var waitingForResponse = AddOrUpdateWaitingForResponse(conversationId);

            try
            {
                var reply = waitingForResponse.Reply.Task;
                if (!reply.Wait(TimeSpan.FromMilliseconds(millisecondsTimeout)))
                {
                    throw new TimeoutException();
                }

                CheckForExceptionResponseAndThrow(reply.Result);
                return ExpectedResponseType<T>(reply.Result);
            }
            finally
            {
                // Removal runs on every exit. An exception thrown from this finally block replaces
                // any exception already leaving the try block, such as a TimeoutException.
                var removed = _WaitingConversations.TryRemove(conversationId, out _);
                if (!removed)
                {
                    throw new RaceInformationServerException("Unable to remove processed EventWaitHandle.");
                }
            }
        }

        public async Task<T> WaitForResponseAsync<T>(string conversationId, int millisecondsTimeout = 15000) where T : class, IMessage
        {
            var waitingForResponse = AddOrUpdateWaitingForResponse(conversationId);

            try
            {
                // The wait ends by the reply or by the timeout, and holds no thread meanwhile.
                var reply = waitingForResponse.Reply.Task;
                if (await Task.WhenAny(reply, Task.Delay(millisecondsTimeout)).ConfigureAwait(false) != reply)
                {
                    throw new TimeoutException();
                }

                CheckForExceptionResponseAndThrow(reply.Result);
                return ExpectedResponseType<T>(reply.Result);
            }
            finally
            {
                var removed = _WaitingConversations.TryRemove(conversationId, out _);
                if (!removed)
                {
                    throw new RaceInformationServerException("Unable to remove processed EventWaitHandle.");
                }
            }
        }

        private void CheckForExceptionResponseAndThrow(IMessage response)
        {
            // A server-side error arrives as an ordinary reply message, so it is checked before
            // the type check.
            if (response is Protocol.v1.ExceptionResponse exceptionResponse)
            {
                throw new RaceInformationServerException(exceptionResponse.Message, exceptionResponse.Code);
            }
        }

        private T ExpectedResponseType<T>(IMessage response)
            where T : class, IMessage
        {
            // A null reply occurs when Handle was given a null message for a conversation that is
            // already waiting.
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
        /// Called when a reply is received. If it arrives before anyone waits, the entry is
        /// created already completed, so the later wait returns at once.
        /// </summary>
        internal void Handle(string conversationId, IMessage message)
        {
            AddOrUpdateWaitingForResponse(conversationId, message);
        }

        private WaitingConversation AddOrUpdateWaitingForResponse(string conversationId, IMessage response = null)
        {
            // The add factory runs only when no entry exists. The update path completes the
            // existing entry, which does nothing if that entry already holds a reply.
            return _WaitingConversations.AddOrUpdate(conversationId, x => new WaitingConversation(response), (x, waitingConversation) =>
            {
                // The first reply stored wins. Later replies for the same id change nothing.
                waitingConversation.Reply.TrySetResult(response);
                return waitingConversation;
            });
        }

        class WaitingConversation
        {
            public WaitingConversation(IMessage response)
            {
                // A null response leaves the entry pending, so a waiter that creates the entry
                // does not complete it itself.
                if (!(response is null))
                {
                    Reply.TrySetResult(response);
                }
            }

            /// <summary>
            /// RunContinuationsAsynchronously keeps the awaiting code from running inline on the
            /// thread that calls Handle.
            /// </summary>
            public TaskCompletionSource<IMessage> Reply { get; } = new TaskCompletionSource<IMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
