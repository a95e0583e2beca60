/*
 * Lets Authorization open the request URL; Browser is used when none is supplied.
 */
using System;

namespace WebUtil.Interfaces
{
    public interface IBrowser
    {
        void OpenNewWindow(Uri requestUrl);
    }
}
