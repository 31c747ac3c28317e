/*
 * Waits for a file to appear and then for it to be openable with no sharing, so the caller learns
 * whether the file exists and no other handle holds it. Both phases poll on the calling thread
 * with 500 ms sleeps, so each phase can block for about 15 seconds. Every failed lock attempt is
 * logged.
 */
using System;
using System.IO;
using System.Threading;

namespace BackgroundService
{
    public class FileChecker
    {
        public static bool CheckExistsAndWaitForFile(String fullPath) 
        {
            bool exists = false;
            if (!File.Exists(fullPath)) 
            {
                int tryCount = 0;
                // The loop polls up to 30 times, so a file that never appears costs about 15
                // seconds before false is returned.
                while (!File.Exists(fullPath) && tryCount < 30) 
                {
                    Thread.Sleep(500);
                    tryCount++;
                }
                // The loop ends either when the file appears or when the tries run out, so the
                // file is checked once more here.
                if (File.Exists(fullPath)) 
                {
                    exists = true;
                }
            } 
            else 
            {
                exists = true;
            }
            if (exists) 
            {
                // make sure we can get an exclusive lock for file, 
                // it is possible that someone else is writing to it 
                // while we want to access it.
                int lockTryCount = 0;
                while (true) 
                {
                    lockTryCount++;
                    try
                    {
                        // FileShare.None makes the open fail while any other handle is open on the
                        // file. The using block disposes the stream before the break, so the lock
                        // is released at once.
                        using (FileStream stream = new FileStream(
                            fullPath, 
                            FileMode.Open, 
                            FileAccess.Read,    // just read, avoids error in account does not have write access, which is also enough for us
                            FileShare.None, 
                            100))
                        {
                            stream.ReadByte();
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Log.Instance.Info("CheckExistsAndWaitForFile failed to get an exclusive lock: " + fullPath + " " 
                            + e);
                        // The counter goes up before each attempt, so this passes on the 31st
                        // failure. That is 31 attempts with 30 sleeps, about 15 seconds, before
                        // giving up.
                        if (lockTryCount > 30)
                        {
                            Logger.Log.Instance.Info("CheckExistsAndWaitForFile giving up after 30 tries " + fullPath);
                            return false;
                        }
                        Thread.Sleep(500);
                    }
                }
                Logger.Log.Instance.Info(
                    "CheckExistsAndWaitForFile returning true after tries " + fullPath + " " + lockTryCount);
                return true;
            } 
            return false;
        }
    }
}
