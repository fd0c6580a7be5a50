using System;
using System.Threading;
using System.Threading.Tasks;

internal static class TaskExtension
{
   /// <summary>
   /// Waits for the task, giving up when the token is cancelled.
   /// </summary>
   public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
   {
      var completion = new TaskCompletionSource<bool>();
      using (cancellationToken.Register(state => ((TaskCompletionSource<bool>)state).TrySetResult(true), completion))
      {
         // Cancelling only stops the wait; the task keeps running and its outcome goes unobserved.
         if (task != await Task.WhenAny(task, completion.Task))
            throw new OperationCanceledException(cancellationToken);
      }
      // Rethrows the task's own exception, if any.
      return await task;
   }
}
