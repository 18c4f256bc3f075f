/*
 * Wraps single web-service calls in a retry loop that also recognises expired sessions. Subclasses
 * supply InvokeMethod, which makes one call through UpdateHelper.Inst.WS. Invoke runs it, judges
 * the reply or exception, stores a good reply in Result, and raises SessionExpired and
 * InvokeCompleted for listeners such as UpdateHelper. The three subclasses differ only in which
 * service method they call and what they send.
 */
using System;
using Fences.WSUpdater;

namespace Fences
{
    public abstract class WSInvoker<T> : IWSinvoker<T>, IWSinvoker
        where T : new()
    {
        /// <summary>
        /// Total number of attempts, including the first one.
        /// </summary>
        internal static int NUM_OF_ATTEMPTS = 2;
        
        /// <summary>
        /// Makes one service call and leaves any exception to Invoke, which decides whether to
        /// retry.
        /// </summary>
        protected abstract T InvokeMethod();

        public event EventHandler InvokeCompleted;
        public event EventHandler SessionExpired;
        public T Result { get; private set; }

        /// <summary>
        /// Calls InvokeMethod up to NUM_OF_ATTEMPTS times. InvokeCompleted is raised exactly once on
        /// every path. Result is set only when a reply arrives that is not a session-ended reply.
        /// </summary>
        public void Invoke()
        {
            
            int i = NUM_OF_ATTEMPTS;
            // Because of the post-decrement, i holds the number of attempts left after this one.
            // With NUM_OF_ATTEMPTS at 2 it is 1 on the first pass and 0 on the second, which is
            // what the i < 1 tests check.
            while (i-- > 0)
            {
                try
                {
                    T r = InvokeMethod();
                    // A null reply raises no event and just uses up an attempt. If every attempt
                    // returns null, the loop ends and only InvokeCompleted is raised.
                    if (r != null)
                    {
                        if (IsSessionEnded(r))
                        {
                            // On the first pass i is 1 and ReCreateSession returns true, so the
                            // loop retries. A second session-ended reply, with i at 0, ends with
                            // SessionExpired.
                            if (i < 1 || !ReCreateSession())
                            {
                                OnSessionExpired();
                                OnInvokeCompleted();
                                return;
                            }
                        }
                        else
                        {
                            Result = r;
                            OnInvokeCompleted();
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ex is System.Net.WebException)
                    {
                        System.Net.WebException webex = ex as System.Net.WebException;
                        // Only HTTP error replies are inspected. A failure that carries no
                        // HttpWebResponse falls through to the retry check below.
                        if (webex.Response is System.Net.HttpWebResponse)
                        {
 
                            System.Net.HttpWebResponse webr = webex.Response as System.Net.HttpWebResponse;
                            switch (webr.StatusCode)
                            {
                                // Forbidden, BadRequest, NotFound and InternalServerError are
                                // reported as an expired session. Any other status code is retried
                                // like any other exception.
                                case System.Net.HttpStatusCode.Forbidden:
                                case System.Net.HttpStatusCode.BadRequest:
                                case System.Net.HttpStatusCode.NotFound:
                                case System.Net.HttpStatusCode.InternalServerError:
                                    OnSessionExpired();
                                    OnInvokeCompleted();
                                    return; //the result is bad, no point for trying again :)
                            }
                        }
                    }
                    
                    // On the last attempt, any exception is reported as an expired session.
                    if (i < 1)
                    {
                        OnSessionExpired();
                        OnInvokeCompleted();
                        return;
                    }
                }
            }
            OnInvokeCompleted();
        }

        private bool ReCreateSession()
        {
            return UpdateHelper.Inst.ReCreateSession();
        }

        /// <summary>
        /// Uses reflection so it works for every result type. It reads a public ErrorCode property
        /// and treats the reply as session-ended when its text is "5", whatever the numeric type. A
        /// type without the property, a null value or a reflection failure gives false.
        /// </summary>
        private bool IsSessionEnded(T result)
        {
            try
            {
                if (result != null)
                {
                    Type ty = result.GetType();
                    System.Reflection.PropertyInfo pi = ty.GetProperty("ErrorCode");

                    if (pi != null)
                    {
                        object o = pi.GetValue(result, null);
                        if (o != null)
                        {
                            if (o.ToString() == "5")
                            {
                                return true;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Common.AddToErrorLog(ex);
            }
	        return false;
	    }

        protected virtual void OnInvokeCompleted()
        {
            if (InvokeCompleted != null)
                InvokeCompleted(this, EventArgs.Empty);
        }

        protected virtual void OnSessionExpired()
        {
            if (SessionExpired !=null)
                SessionExpired(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Sends a FeedBackInfo through SetFeedback; Result holds the boolean reply wrapper.
    /// </summary>
    public class FeedbackInvoker : WSInvoker<Fences.WSUpdater.WSResultOfBoolean>
    {
        public FeedBackInfo Info { get; private set; }

        public FeedbackInvoker(FeedBackInfo info)
            : base()
        {
            Info = info;
        }
        protected override Fences.WSUpdater.WSResultOfBoolean InvokeMethod()
        {
            return UpdateHelper.Inst.WS.SetFeedback(Info);
        }
    }


    /// <summary>
    /// UpdateHelper.GetVersionInfo uses this. It passes the EnvironmentInfo object straight to the
    /// service's GetVersionInfo.
    /// </summary>
    public class GetVersionInfoInvoker : WSInvoker<Fences.WSUpdater.WSResultOfVersionInfo>
    {
        public EnvironmentInfo EnvironmentInfo { get; private set; }

        public GetVersionInfoInvoker(EnvironmentInfo info):
            base()
        {
            EnvironmentInfo = info;
        }

        protected override Fences.WSUpdater.WSResultOfVersionInfo InvokeMethod()
        {
            return UpdateHelper.Inst.WS.GetVersionInfo(EnvironmentInfo);
        }
    }


    public class GetVersionInfo2Invoker : WSInvoker<Fences.WSUpdater.WSResultOfVersionInfo>
    {
        public EnvironmentInfo EnvironmentInfo { get; private set; }

        public GetVersionInfo2Invoker(EnvironmentInfo info) :
            base()
        {
            EnvironmentInfo = info;
        }

        protected override Fences.WSUpdater.WSResultOfVersionInfo InvokeMethod()
        {
            // Sends the same EnvironmentInfo to GetVersionInfo2 as a string from
            // Common.SerializeObjectToString, not as a typed object.
            string serializedInfo = Common.SerializeObjectToString(EnvironmentInfo);
            return UpdateHelper.Inst.WS.GetVersionInfo2(serializedInfo);
        }
    }
}
