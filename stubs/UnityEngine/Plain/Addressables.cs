// Stand-in for the engine's Addressables package (UnityEngine.AddressableAssets, ResourceManagement): every
// operation is done at once: a download has nothing to fetch; a load finds its key in the catalog the host
// sets (as Resources does) or fails.
using System;
using System.Collections;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public enum AsyncOperationStatus { None = 0, Succeeded = 1, Failed = 2 }

	public struct AsyncOperationHandle : IEnumerator
	{
		internal AsyncOperationHandle(AsyncOperationStatus status, Exception exception) { Status = status; OperationException = exception; }

		public AsyncOperationStatus Status { get; }
		public Exception OperationException { get; }
		public bool IsDone => Status != AsyncOperationStatus.None;
		public float PercentComplete => IsDone ? 1f : 0f;
		public event Action<AsyncOperationHandle> Completed { add => value(this); remove { } }
		object IEnumerator.Current => null;
		bool IEnumerator.MoveNext() => !IsDone;
		void IEnumerator.Reset() { }
	}

	public struct AsyncOperationHandle<TObject> : IEnumerator
	{
		internal AsyncOperationHandle(AsyncOperationStatus status, TObject result, Exception exception) { Status = status; Result = result; OperationException = exception; }

		public AsyncOperationStatus Status { get; }
		public TObject Result { get; }
		public Exception OperationException { get; }
		public bool IsDone => Status != AsyncOperationStatus.None;
		public float PercentComplete => IsDone ? 1f : 0f;
		public event Action<AsyncOperationHandle<TObject>> Completed { add => value(this); remove { } }
		object IEnumerator.Current => null;
		bool IEnumerator.MoveNext() => !IsDone;
		void IEnumerator.Reset() { }
	}
}

namespace UnityEngine.AddressableAssets
{
	[Serializable]
	public class AssetReference
	{
		[SerializeField] string m_AssetGUID = "";

		public AssetReference() { }
		public AssetReference(string guid) { m_AssetGUID = guid; }

		public object RuntimeKey => m_AssetGUID;
		public override string ToString() => "[" + m_AssetGUID + "]";
	}

	[Serializable]
	public class AssetReferenceGameObject : AssetReference
	{
		public AssetReferenceGameObject(string guid) : base(guid) { }
	}

	public static class Addressables
	{
		public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false) =>
			new AsyncOperationHandle(AsyncOperationStatus.Succeeded, null);

		/// <summary>
		/// Not part of Unity: the host sets this lookup from key to asset, and while it is null
		/// every LoadAssetAsync fails.
		/// </summary>
		public static Func<object, object> catalog;

		public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
			catalog?.Invoke((key as AssetReference)?.RuntimeKey ?? key) is TObject found
				? new AsyncOperationHandle<TObject>(AsyncOperationStatus.Succeeded, found, null)
				: new AsyncOperationHandle<TObject>(AsyncOperationStatus.Failed, default,
				new InvalidOperationException("No addressable content catalog holds the key " + ((key as AssetReference)?.RuntimeKey ?? key) + "."));
	}
}
