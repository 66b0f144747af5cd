using UnityEngine;
using System;

namespace Utils
{
    /// <summary>
    /// 对弱引用进行封装，泛型指针。
    /// </summary>
    public class WPtr<T> : WeakReference
    {
        /// <summary>
        /// 构造时只能为一个指定指针对象。
        /// </summary>
        /// <param name="obj">指向的类型。</param>
	    public WPtr(T obj)
            : base(obj)
        {
        }

        /// <summary>
        /// 获得指向的对象指针
        /// </summary>
        public T Obj
        {
            // Target becomes null once the object is collected, so Obj then returns null for
            // reference types.
            get { return (T)Target; }
        }

        /// <summary>
        /// 进行到指定类型指针的转换
        /// </summary>
        /// <typeparam name="NT">转换到指定的指针类型</typeparam>
        public WPtr<NT> Cast<NT>() where NT : T
        {
            // Throws InvalidCastException when the target is not an NT.
            return new WPtr<NT>((NT)Obj);
        }
    }
}
