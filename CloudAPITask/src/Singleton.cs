/*
 * Shows a lazily created single instance guarded by double-checked locking, the same scheme
 * CloudAPI uses.
 */
using System;
using System.Windows;
using System.Windows.Controls;


/* 
 * 1. 单例模式的优点：(1)在内存里只有一个实例，减少了内存的开销，
 * 					  (2)可以避免对资源的多重占用，
 * 					  (3)设置全局访问点，严格控制访问。 
 * 2. 单例需要考虑的问题：多线程。
 * 3. 实现原理：保证一个类只有一个实例，并且提供一个访问它的全局访问点，也就是说无论Client如何访问，都是使用这个实例，那么只要控制这个实例在应用程序的作用范围内唯一即可。
 * */

namespace CloudAPI_Task
{
	public class Singleton
	{
		
		private Singleton()
		{
			
		}

		private static volatile   Singleton _instance = null;
		private static readonly Object lockHelper = new Object();
		public static Singleton CreateInstance()
		{
			// The outer check skips the lock once the instance exists, and the inner check stops a
			// thread that waited on the lock from building another.
			if (_instance == null)
			{
				lock(lockHelper)
				{
					if (_instance == null)
					{
						_instance = new Singleton();
					}
				}	
			}
			
			return _instance;
		}
	}
}
