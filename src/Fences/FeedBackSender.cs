/*
 * Packages a rank, comment and email address with environment info from UpdateHelper.Inst into a
 * FeedBackInfo, passes it to a FeedbackInvoker and reports the outcome as a bool.
 */
using System;
using System.Threading;
using Fences.WSUpdater;

namespace Fences
{
    public class FeedBackSender
    {
        #region PROPERTIES

        public float Rank { get; private set; }

        public string Comment { get; private set; }

        public string EmailAddress { get; private set; }

        #endregion

        #region INITIALIZTION

        public FeedBackSender(float rank, string comment, string emailAddress)
        {
            Rank = rank;
            Comment = comment;
            EmailAddress = emailAddress;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Returns the invoker's Result.Data once Invoke completes; any exception yields false
        /// instead of reaching the caller.
        /// </summary>
        public bool Send()
        {
            try
            {
                // Environment info is gathered here rather than in the constructor, so it reflects
                // the state when Send is called.
                var feedbackInfo = new FeedBackInfo
                {
                    Comment = Comment,
                    EmailAddress = EmailAddress,
                    Rank = Rank,
                    EnvironmentInfo = UpdateHelper.Inst.GetEnvironmentInfo()
                };

                var instance = new FeedbackInvoker(feedbackInfo);

                instance.Invoke();

                return instance.Result.Data;
            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                // A ThreadAbortException skips this log; any other exception is logged and then
                // falls through to the false return.
                Common.AddToErrorLog(ex);
            }

            return false;
        }

        #endregion
    }
}
