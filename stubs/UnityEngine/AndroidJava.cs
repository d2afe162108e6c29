// Stand-in for Unity's Android bridge (AndroidJavaClass, AndroidJavaObject): only the class java.util.Locale,
// whose default locale answers from this process's current culture. Other classes are not found, as in Unity
// when a Java class does not exist.
using System;
using System.Globalization;

namespace UnityEngine
{
	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject : IDisposable
	{
		readonly string _className;
		readonly CultureInfo _locale;

		internal AndroidJavaObject(string className, CultureInfo locale) { _className = className; _locale = locale; }

		/// <summary>java.util.Locale: getLanguage and getCountry of the culture the object stands for.</summary>
		public T Call<T>(string methodName, params object[] args)
		{
			if (_locale != null && methodName == "getLanguage") return (T)(object)_locale.TwoLetterISOLanguageName;
			if (_locale != null && methodName == "getCountry")
				return (T)(object)(_locale.Name == "" || _locale.IsNeutralCulture ? "" : new RegionInfo(_locale.Name).TwoLetterISORegionName);
			throw NoSuchMethod(methodName);
		}

		internal Exception NoSuchMethod(string methodName) { return new AndroidJavaException("java.lang.NoSuchMethodError: no method with name='" + methodName + "' in class " + _className); }

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		const string Locale = "java.util.Locale";

		public AndroidJavaClass(string className) : base(className, null)
		{
			if (className != Locale) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
		}

		/// <summary>java.util.Locale.getDefault: the locale of this process's current culture.</summary>
		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (methodName == "getDefault") return (T)(object)new AndroidJavaObject(Locale, CultureInfo.CurrentCulture);
			throw NoSuchMethod(methodName);
		}
	}
}
