/*
 * Maps task types to class names and builds task instances by reflection, handing each one its
 * parameter dictionary.
 */
using System;
using System.Collections.Generic;


namespace CloudAPI_Task
{
    //call api task factory
    public  class CloudAPITaskFactory
    {
        /// <summary>
        /// Keyed by the TaskType value's name as given by Convert.ToString, and shared by all
        /// callers through a static field.
        /// </summary>
        static Dictionary<string, string> g_registry = new Dictionary<string, string>();

        /// <summary>
        /// Registering the same type twice throws, because Dictionary.Add rejects duplicate keys.
        /// </summary>
        public static void regClientTask(TaskType type, string className)
        {
            string typeName = Convert.ToString(type);
            g_registry.Add(typeName, className);
        }

        /// <summary>
        /// Registers the runtime type of the given instance by its full name.
        /// </summary>
        public static void regClientTask(TaskType type,object taskClass)
        {
            string typeName = Convert.ToString(type);
            Type t = taskClass.GetType();
            string taskClassName = t.FullName;
            g_registry.Add(typeName, taskClassName);
        }

        /// <summary>
        /// Any failure returns null, such as an unregistered type, an unknown class name or a class
        /// that is not a CloudAPITask. The caller's dictionary is stored by reference, so later
        /// changes to it show up in the task.
        /// </summary>
        public static CloudAPITask getCloudAPITask(TaskType type ,Dictionary<string, string> param)
        {
            CloudAPITask task = null;
            try
            {
                string typeName = Convert.ToString(type);
                string className = g_registry[typeName];
                Type taskType = Type.GetType(className, true);
                if (taskType != null)
                {
                     task = (CloudAPITask)Activator.CreateInstance(taskType);
                     task.paramDictonary = param;
                }

            }
            catch
            {
                task = null;
            }

            return task;
        }
    }
}
