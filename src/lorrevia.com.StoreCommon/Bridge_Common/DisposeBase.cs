/*
 * Base class that collects release callbacks through AddRelease and runs them in the order they
 * were added when Dispose is called.
 */
using System;
using System.Collections.Generic;

namespace lorrevia.com.Bridge.Common
{
    /// <summary>
    /// Dispose時に登録された解放処理を1回ずつ実行する基底クラスです。
    /// </summary>
    public abstract class DisposeBase : IDisposable
    {
        /// <summary>
        /// 解放処理
        /// </summary>
        protected delegate void ReleaseMethod();

        private List<ReleaseMethod> m_ReleaseMethods = new List<ReleaseMethod>(); //未実行の解放処理

        /// <summary>
        /// 解放処理を登録します。
        /// </summary>
        protected void AddRelease(ReleaseMethod inReleaseMethod)
        {
            m_ReleaseMethods.Add(inReleaseMethod);
        }

        /// <summary>
        /// 登録された解放処理を実行します。2回目以降は何もしません。
        /// </summary>
        public void Dispose()
        {
            List<ReleaseMethod> tReleaseMethods = m_ReleaseMethods;
            // The list is swapped out before the callbacks run, so a second Dispose finds it
            // empty. If a callback throws, the rest of that batch is neither run nor kept.
            m_ReleaseMethods = new List<ReleaseMethod>();
            foreach (ReleaseMethod tReleaseMethod in tReleaseMethods)
            {
                tReleaseMethod();
            }
        }
    }
}
