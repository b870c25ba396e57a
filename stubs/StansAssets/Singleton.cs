// Stand-in for SA.Common.Pattern.Singleton<T> (Stan's Assets): one instance made on first use.
namespace SA.Common.Pattern
{
	public abstract class Singleton<T> where T : class, new()
	{
		static T _instance;
		public static T Instance { get { return _instance ?? (_instance = new T()); } }
	}
}
