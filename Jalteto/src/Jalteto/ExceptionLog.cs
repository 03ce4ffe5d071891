/*
 * Keeps one shared error log. Callers get the single instance from CreateInstance and pass
 * messages to setExceptionLog. That method stamps each message with the current time, appends it
 * to an in-memory list and hands the whole list to a string-collection serializer to save at a
 * fixed XML path.
 */
using System;
using System.Collections.Generic;
using Utility.SerializationHelper;

namespace Jalteto
{
    public class ExceptionLog
    {
        /// <summary>
        /// Volatile so that the unlocked null check in CreateInstance sees a fully built instance;
        /// the second check inside the lock stops two threads from each creating one.
        /// </summary>
        private static volatile ExceptionLog _instance = null;
        private static readonly object lockHelper = new object();

        private CollectionSerializer<string> collectionSerializer;

        private List<string> infoList;


        private  ExceptionLog() {
            collectionSerializer = new CollectionSerializer<string>();
            infoList = new List<string>();
        }

        public static ExceptionLog CreateInstance()
        {
            if (_instance == null)
            {
                lock (lockHelper)
                {
                    if (_instance == null)
                    {
                        _instance = new ExceptionLog();
                    }
                }
            }
            return _instance;
        }

        private static string ExceptionLogPath() {
            return "/ExceptionLog.xml";
        }

        public void setExceptionLog(string errorInfo)
        {

            string result = string.Format("{0} {1}",DateTime.Now.ToString(),errorInfo);

            infoList.Add(result);
            collectionSerializer.ObjectList = infoList;
            collectionSerializer.SaveXML(ExceptionLogPath());
        }
    }
}
