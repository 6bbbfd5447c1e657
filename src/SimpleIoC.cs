/*
 * Resolves a requested type to a registered concrete type and builds it with
 * Activator.CreateInstance, either fresh or as a cached singleton. The GetPage overloads resolve
 * pages the same way, keyed by a view model type, and GetPage(model) also sets that model as the
 * page's BindingContext. Types must be registered before they are resolved.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CALRILIO
{
	public static class SimpleIoC
	{
		private static readonly Dictionary<Type, Type> RegisteredTypes =
			new Dictionary<Type, Type>();

		/// <summary>
		/// Keyed by the concrete type, so requested types mapped to the same class share one
		/// instance.
		/// </summary>
		private static readonly Dictionary<Type, object> Singletons =
			new Dictionary<Type, object>();

		public static void Register<TType, TType1>()
			where TType1 : TType
		{
			RegisteredTypes[typeof(TType)] = typeof(TType1);
		}
		public static void Register(Type type, Type type2)
		{
			RegisteredTypes[type] = type2;
		}
		public static void RegisterPage<TType, TType1>()
			where TType : BaseViewModel
			where TType1 : Page
		{
			RegisteredTypes[typeof(TType)] = typeof(TType1);
		}

		public static Page GetPage(BaseViewModel model, bool singleton = true)
		{
			var page = GetPage(model.GetType(), singleton);
			page.BindingContext = model;
			return page;
		}

		public static T GetPage<T>(BaseViewModel model, bool singleton = true)
			where T : Page
		{
			return (T)GetPage(model, singleton);
		}

		public static Page GetPage<T>(bool singleton = true)
		{
			return GetObject<T, Page>(singleton);
		}

		public static Page GetPage(Type type, bool singleton = true)
		{
			return GetObject<Page>(type, singleton);
		}

		public static T GetObject<T>(bool singleton = true)
		{
			return GetObject<T, T>(singleton);
		}

		public static T1 GetObject<T, T1>(bool singleton = true)
		{
			var type = typeof(T);
			return GetObject<T1>(type, singleton);
		}

		public static T GetObject<T>(Type type, bool singleton = true)
		{
			Type registeredType;
			// Unregistered types return default(T), for example null for a Page, instead of
			// throwing.
			if (!RegisteredTypes.TryGetValue(type, out registeredType))
				return default(T);
			if (!singleton)
				return (T)Activator.CreateInstance(registeredType);

			object instance;
			if (!Singletons.TryGetValue(registeredType, out instance))
				Singletons[registeredType] = instance =
				(T)Activator.CreateInstance(registeredType);

			return (T)instance;
		}


	}
}
