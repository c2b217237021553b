/*
 * Wraps delegates so calls run on the Dispatcher of the thread that created the wrapper. A call
 * from that thread runs directly; any other thread blocks in Dispatcher.Invoke until the call has
 * run there. The explicit conversion from a delegate caches one wrapper per equal delegate in a
 * static dictionary for each generic type. The implicit conversions turn a wrapper back into a
 * delegate bound to its Invoke, and the one- to three-argument forms can also produce other
 * delegate types through As.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Threading;

namespace JalbeNix.Utils
{
    public class Invoker
    {
        public static implicit operator Action(Invoker Invoker) => Invoker.Invoke;
        /// <summary>
        /// A new wrapper is built as the GetOrAdd argument on every conversion, but the first one
        /// stored for an equal delegate is kept. Later conversions made on other threads therefore
        /// still get the dispatcher of the first converting thread.
        /// </summary>
        public static explicit operator Invoker(Action action) => created.GetOrAdd(action, new Invoker(action));
        private readonly Action m_Action;
		private readonly Dispatcher m_Dispatcher;
		private static ConcurrentDictionary < Action, Invoker > created = new ConcurrentDictionary < Action, Invoker > ();
		private Invoker(Action action)
		{
			m_Action = action;
			// Dispatcher.CurrentDispatcher creates a dispatcher for the calling thread if it has
			// none, so the wrapper is bound to whichever thread constructed it.
			m_Dispatcher = Dispatcher.CurrentDispatcher;
		}

		/// <summary>
		/// Dispatcher.Invoke(Action) is in its own method: Mono's WindowsBase lacks it, and a caller
		/// that names it directly cannot even run its same-thread branch there.
		/// </summary>
		internal static void OnDispatcher(Dispatcher dispatcher, Action action) => dispatcher.Invoke(action);

		/// <summary>
		/// Both branches are synchronous: the caller returns only after the action has run, either
		/// inline or on the dispatcher's thread.
		/// </summary>
		public void Invoke()
		{
			if (m_Dispatcher.CheckAccess())
				m_Action.Invoke();
			else
				Invoker.OnDispatcher(m_Dispatcher, () => m_Action.Invoke());
		}
	}

	public class Invoker<T>
	{
		public static implicit operator Action<T>(Invoker<T> Invoker) => Invoker.Invoke;
		public static explicit operator Invoker<T>(Action<T> action) => created.GetOrAdd(action, new Invoker<T>(action));

		ConcurrentDictionary<Type, object> createdDelegates = new ConcurrentDictionary<Type, object>();
		/// <summary>
		/// Builds a delegate of the requested type bound to this instance's Invoke, so its
		/// signature must match Invoke (one T, no return value) or CreateDelegate throws.
		/// CreateDelegate runs on every call, but the first result stored for a type is the one
		/// returned each time.
		/// </summary>
		public TypedEventHandler As<TypedEventHandler>() where TypedEventHandler:class => createdDelegates.GetOrAdd(typeof(TypedEventHandler), Delegate.CreateDelegate(typeof(TypedEventHandler), this, nameof(Invoke))) as TypedEventHandler;

		private readonly Action<T> m_Action;
		private readonly Dispatcher m_Dispatcher;
		private static ConcurrentDictionary<Action<T>, Invoker<T>> created = new ConcurrentDictionary<Action<T>, Invoker<T>>();
		private Invoker(Action<T> action)
		{
			m_Action = action;
			m_Dispatcher = Dispatcher.CurrentDispatcher;
		}

		public void Invoke(T obj)
		{
			if (m_Dispatcher.CheckAccess())
				m_Action.Invoke(obj);
			else
				Invoker.OnDispatcher(m_Dispatcher, () => m_Action.Invoke(obj));
		}
	}

	public class Invoker<T1, T2>
    {
		public static implicit operator Action<T1, T2>(Invoker<T1, T2> Invoker) => Invoker.Invoke;
		/// <summary>
		/// Treats the event sender as T1 through a cast, which throws InvalidCastException when the
		/// sender is not a T1. Each conversion makes a new delegate object, unlike As, which
		/// returns a cached one.
		/// </summary>
		public static implicit operator EventHandler<T2>(Invoker<T1, T2> Invoker) => (a, b) => Invoker.Invoke((T1)a, b);
		public static explicit operator Invoker<T1, T2>(Action<T1, T2> action) => created.GetOrAdd(action, new Invoker<T1, T2>(action));
		
		ConcurrentDictionary<Type, object> createdDelegates = new ConcurrentDictionary<Type, object>();
		public TypedEventHandler As<TypedEventHandler>() where TypedEventHandler : class => createdDelegates.GetOrAdd(typeof(TypedEventHandler), Delegate.CreateDelegate(typeof(TypedEventHandler), this, nameof(Invoke))) as TypedEventHandler;

		private readonly Action<T1, T2> m_Action;
		private readonly Dispatcher m_Dispatcher;
		private static ConcurrentDictionary<Action<T1, T2>, Invoker<T1, T2>> created = new ConcurrentDictionary<Action<T1, T2>, Invoker<T1, T2>>();
		private Invoker(Action<T1, T2> action)
		{
			m_Action = action;
			m_Dispatcher = Dispatcher.CurrentDispatcher;
		}

		public void Invoke(T1 obj1, T2 obj2)
		{
			if (m_Dispatcher.CheckAccess())
                m_Action.Invoke(obj1, obj2);
            else
                Invoker.OnDispatcher(m_Dispatcher, () => m_Action.Invoke(obj1, obj2));
		}
	}

	public class Invoker<T1, T2, T3>
	{
		public static implicit operator Action<T1,T2,T3>(Invoker<T1, T2, T3> Invoker) => Invoker.Invoke;
		public static explicit operator Invoker<T1, T2, T3>(Action<T1,T2,T3> action) => created.GetOrAdd(action, new Invoker<T1,T2, T3>(action));
		
		ConcurrentDictionary<Type, object> createdDelegates = new ConcurrentDictionary<Type, object>();
		public TypedEventHandler As<TypedEventHandler>() where TypedEventHandler : class => createdDelegates.GetOrAdd(typeof(TypedEventHandler), Delegate.CreateDelegate(typeof(TypedEventHandler), this, nameof(Invoke))) as TypedEventHandler;

		private readonly Action<T1, T2, T3> m_Action;
		private readonly Dispatcher m_Dispatcher;
		private static ConcurrentDictionary<Action<T1, T2, T3>, Invoker<T1, T2, T3>> created = new ConcurrentDictionary<Action<T1, T2, T3>, Invoker<T1, T2, T3>>();
		private Invoker(Action<T1, T2, T3> action)
		{
			m_Action = action;
			m_Dispatcher = Dispatcher.CurrentDispatcher;
		}

		public void Invoke(T1 obj1, T2 obj2, T3 obj3)
		{
			if (m_Dispatcher.CheckAccess())
                m_Action.Invoke(obj1, obj2, obj3);
            else
                Invoker.OnDispatcher(m_Dispatcher, () => m_Action.Invoke(obj1, obj2, obj3));
		}
	}
	/// <summary>
	/// The four- and five-argument forms offer only the Action conversions, without As or an
	/// EventHandler conversion.
	/// </summary>
	public class Invoker<T1, T2, T3, T4>
	{
		
		public static implicit operator Action<T1,T2,T3,T4>(Invoker<T1, T2, T3, T4> Invoker) => Invoker.Invoke;
		public static explicit operator Invoker<T1, T2, T3, T4>(Action<T1,T2,T3,T4> action) => created.GetOrAdd(action, new Invoker<T1,T2,T3,T4>(action));

		private readonly Action<T1, T2, T3, T4> m_Action;
		private readonly Dispatcher m_Dispatcher;
		private static ConcurrentDictionary<Action<T1, T2, T3, T4>, Invoker<T1, T2, T3, T4>> created = new ConcurrentDictionary<Action<T1, T2, T3, T4>, Invoker<T1, T2, T3, T4>>();
		private Invoker(Action<T1, T2, T3, T4> action)
		{
			m_Action = action;
			m_Dispatcher = Dispatcher.CurrentDispatcher;
		}

		public void Invoke(T1 obj1, T2 obj2, T3 obj3, T4 obj4)
		{
			if (m_Dispatcher.CheckAccess())
                m_Action.Invoke(obj1, obj2, obj3, obj4);
            else
                Invoker.OnDispatcher(m_Dispatcher, () => m_Action.Invoke(obj1, obj2, obj3, obj4));
		}
	}
	public class Invoker<T1, T2, T3, T4, T5>
	{
		public static implicit operator Action<T1,T2,T3,T4,T5>(Invoker<T1, T2, T3, T4,T5> Invoker) => Invoker.Invoke;
		public static explicit operator Invoker<T1, T2, T3, T4, T5>(Action<T1,T2,T3,T4,T5> action) => created.GetOrAdd(action, new Invoker<T1,T2,T3,T4,T5>(action));

		private readonly Action<T1, T2, T3, T4,T5> m_Action;
		private readonly Dispatcher m_Dispatcher;
		private static ConcurrentDictionary<Action<T1, T2, T3, T4, T5>, Invoker<T1, T2, T3, T4, T5>> created = new ConcurrentDictionary<Action<T1, T2, T3, T4, T5>, Invoker<T1, T2, T3, T4, T5>>();
		private Invoker(Action<T1, T2, T3, T4, T5> action)
		{
			m_Action = action;
			m_Dispatcher = Dispatcher.CurrentDispatcher;
		}

		public void Invoke(T1 obj1, T2 obj2, T3 obj3, T4 obj4, T5 obj5)
		{
			if (m_Dispatcher.CheckAccess())
                m_Action.Invoke(obj1, obj2, obj3, obj4, obj5);
            else
                Invoker.OnDispatcher(m_Dispatcher, () => m_Action.Invoke(obj1, obj2, obj3, obj4, obj5));
		}
	}
}
