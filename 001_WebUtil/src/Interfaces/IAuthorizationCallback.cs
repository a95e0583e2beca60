/*
 * Receives one of four sign-in outcomes from Authorization.SignInAsync: the code, a failure, a
 * cancel or a timeout.
 */
using System;

namespace WebUtil.Interfaces
{
    public interface IAuthorizationCallback
    {
        void SignInCompleted(string strCode);
        void SignInFailed(AggregateException ex);
        void SignInCanceled();
        void SignInTimedOut();
    }
}
