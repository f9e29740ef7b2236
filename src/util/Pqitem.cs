/*
 * One queued print job: a priority and its content dictionary.
 */
using System;
using System.Collections.Generic;

namespace MilaLin.util
{
    /// <summary>
    /// 打印队列项
    /// </summary>
    public struct Pqitem
    {
        public int priority;

        public Dictionary<String, Object> pcontent;
    }
}
