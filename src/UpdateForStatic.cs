/*
 * Static entry point that builds an Update from a server, user and password list and runs
 * StartUpdate on the calling thread.
 */
using System.Collections.Generic;

namespace UpdateThread
{
    public class UpdateForStatic
    {
        /// <summary>
        /// 开线程调用 begin
        /// </summary>
        /// <param name="FtpArr"></param>
        public static void StartThread(List<string> FtpArr)
        {
            Update update = new Update(FtpArr);
            update.StartUpdate();
        }
    }
}
