using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;       // DllImport 引用托管（.NET）环境之外提供的非托管（如动态链接库），在非托管代码中，方法以 DLL 导出。   
using System.Runtime.CompilerServices;      // InternalCall 属性将标记为内部调用 (internalcall) 的方法，调用 C++目标函数

namespace Utils
{
    /// <summary>
    /// 进行 WWW 方式 ping 的类 
    /// </summary>
    public class WWWPing
    {
        public WWWPing()
        {
        }


        /// <summary>
        /// ping 是否已经完成。
        /// </summary>
        public bool IsDone
        {
            get;
            set;
        }


        /// <summary>
        /// 如果完成则保存 ping 结果，默认值为 9999。
        /// </summary>
        public int Ping
        {
            get;
            set;
        }


        /// <summary>
        /// 对象附加数据。
        /// </summary>
        public object UserData
        {
            get;
            set;
        }
        
        /// <summary>
        /// 用于初始化发生异步 web 请求，如果 ping 成功，会在 Ping 中保存 ping 值。
        /// </summary>
        /// <param name="adress">要 ping 的目标地址</param>
        /// <param name="maxTime">超时设置，超过这个时间认为 ping 失败，未设置默认为 2 秒钟</param>
        public IEnumerator StartPing(string adress, float maxTime = 2.0f)
        {
            IsDone = false;

            // 9999 stays as the result when the request fails or times out.
            Ping = 9999;

            float startTime = Time.time;

            // The random query value changes the URL on each call, so a cached copy is less likely
            // to answer.
            WWW www = new WWW("http://" + adress + "/ping.txt?" + Random.Range(0, 1000000).ToString());

            while (!www.isDone)
            {
                yield return null;
                // Checked once per frame against Time.time, so results and the timeout have frame
                // granularity.
                if ((Time.time - startTime) > maxTime)
                {
                    break;
                }
            }

            if (www.isDone && www.error == null)
            {
                // In milliseconds, e.g. 0.15 s elapsed gives 150.
                Ping = (int)((Time.time - startTime) * 1000);
            }
            www.Dispose();

            // Set on every exit, including failure, so callers compare Ping with 9999.
            IsDone = true;
        }
    }
}
