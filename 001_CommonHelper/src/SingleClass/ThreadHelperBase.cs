using System.Collections.Generic;
using System.Threading;
using System.Reflection;


namespace CommonHelper.SingleClass
{
    /// <summary>
    /// 线程基类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class ThreadHelperBase<T> where T : class
    {
        private static T instance;
        private static readonly object instanceLocker = new object();
        /// <summary>
        /// 多线程单例
        /// </summary>
        public static T Instance
        {
            get 
            {
                if (instance != null)
                {
                    return instance;
                }
                else
                {
                    // Threads that get here together take turns, and only the first builds it.
                    lock (instanceLocker)
                    {
                        if (instance != null) return instance;
                        // Builds the instance by reflection from the type's full name, so T needs a
                        // public parameterless constructor found in T's own assembly.
                        instance = (T)Assembly.GetAssembly(typeof(T)).CreateInstance(typeof(T).ToString());
                        return instance;
                    }
                }
            }
        }

        /// <summary>
        /// 创建线程池 开始线程
        /// </summary>
        public void Start()
        {
            // A repeated Start while the flag is set returns here, so no second worker thread is
            // created.
            if (isStart)
            {
                return;
            }
            isStart = true;
            threadIndex++;
            isStartLst.Add(isStart);
            StartTop(threadIndex);
        }
        /// <summary>
        /// 子类创建线程
        /// </summary>
        protected virtual void StartTop(int index)
        {
            // IsBackground and Priority are read only when the thread is created; changing them
            // later does not affect a running thread.
            Thread thread = new Thread(Internal_StartTop)
            {
                IsBackground = IsBackground,
                Priority = Priority
            };

            thread.Start(index);
        }
        /// <summary>
        /// 抽象是线程内部逻辑(子类继承并实现, 必须调用Stop停止线程)
        /// </summary>
        protected virtual void Internal_Start()
        {
        }


        /// <summary>
        /// 创建线程 停止线程
        /// </summary>
        public void Stop()
        {
            isStart = false;
            if (threadIndex != -1)
            {
                isStartLst[threadIndex] = false;
            }
            // Internal_Stop runs after the flags are cleared, so the loop sees the stop request no
            // later than its next pass.
            Internal_Stop();
        }
       
        /// <summary>
        /// 子类继承并实现, 用于关闭线程操作
        /// </summary>
        protected virtual void Internal_Stop()
        {
        }

        private int threadIndex = -1;
        /// <summary>
        /// 调用私有线程池-线程激活标识list
        /// </summary>
        protected List<bool> isStartLst = new List<bool>();
        /// <summary>
        /// StartTop isStart方式 线程Stop标识
        /// </summary>
        protected bool isStart;
        /// <summary>
        /// 调用私有线程池-线程IsBackground标识
        /// </summary>
        protected bool IsBackground;
        /// <summary>
        /// 调用私有线程池-线程Priority标识
        /// </summary>
        protected ThreadPriority Priority;
        
        /// <summary>
        /// 内部使用Thread线程池
        /// </summary>
        /// <param name="index"></param>
        private void Internal_StartTop(object index)
        {
            // The flag is checked only between passes, so Internal_Start must return for Stop to
            // end the thread.
            while (isStartLst[(int)index])
            {
                Internal_Start();
            }
        }
    }
}
