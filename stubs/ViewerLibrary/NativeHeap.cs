// Stand-in for the native viewer library (the engine that lays out, renders, searches and annotates books):
// its heap. Engine objects are unmanaged blocks (Marshal.AllocHGlobal) whose first int is a handle into a
// managed table of state objects; shared pointers are 8-byte {int object handle @0, int count handle @4}.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal static unsafe class NativeHeap
{
	sealed class Count { internal int N = 1, Obj; internal IntPtr Target; }
	static readonly Dictionary<int, object> sTable = new Dictionary<int, object>();
	static readonly Dictionary<IntPtr, int> sOwned = new Dictionary<IntPtr, int>();
	static int sNext;

	internal static int Put(object o) { lock (sTable) { sTable[++sNext] = o; return sNext; } }
	internal static object Get(int h) { lock (sTable) return h != 0 && sTable.TryGetValue(h, out var o) ? o : null; }
	internal static void Drop(int h) { lock (sTable) sTable.Remove(h); }
	/// <summary>Zeroed block; its low dword is never 0, as the wrapper tests (Int32)pointer for null.</summary>
	internal static void* Alloc(int size)
	{
		IntPtr p;
		while (((long)(p = Marshal.AllocHGlobal(Math.Max(size, 8))) & 0xffffffffL) == 0) { }
		for (int i = 0; i < Math.Max(size, 8); i++) ((byte*)p)[i] = 0;
		return (void*)p;
	}
	/// <summary>A new engine object: a block whose int @0 is the handle of its managed state.</summary>
	internal static T* New<T>(object state) where T : unmanaged
	{
		T* p = (T*)Alloc(sizeof(T));
		*(int*)p = Put(state);
		lock (sTable) sOwned[(IntPtr)p] = *(int*)p;
		return p;
	}
	internal static S State<S>(void* p) where S : class => p == null ? null : Get(*(int*)p) as S;
	/// <summary>The state behind handle h, made on first use.</summary>
	internal static S Of<S>(ref int h) where S : class, new()
	{
		if (!(Get(h) is S s)) h = Put(s = new S());
		return s;
	}
	/// <summary>The state of the object at p; a zeroed block becomes a fresh object on first use.</summary>
	internal static S Of<S>(void* p) where S : class, new()
	{
		if (p == null) return new S();
		lock (sTable)
		{
			if (Get(*(int*)p) is S s) return s;
			*(int*)p = Put(s = new S());
			sOwned[(IntPtr)p] = *(int*)p;
			return s;
		}
	}
	internal static void Free(void* p)
	{
		if (p == null) return;
		lock (sTable) { if (sOwned.TryGetValue((IntPtr)p, out int h)) { sOwned.Remove((IntPtr)p); sTable.Remove(h); } }
		Marshal.FreeHGlobal((IntPtr)p);
	}

	// shared pointers
	internal static void Share(void* sp, void* target)
	{
		int obj = Put((IntPtr)target);
		*(int*)sp = obj;
		((int*)sp)[1] = Put(new Count { Obj = obj, Target = (IntPtr)target });
	}
	internal static T* NewShared<T>(void* target) where T : unmanaged { T* p = (T*)Alloc(8); Share(p, target); return p; }
	internal static void* Target(void* sp) => sp != null ? Target(*(int*)sp) : null;
	internal static void* Target(int px) => Get(px) is IntPtr ip ? (void*)ip : null;
	internal static void AddRef(void* count) { if (count != null && Get(*(int*)count) is Count c) c.N++; }
	internal static void Release(void* count)
	{
		if (count == null || !(Get(*(int*)count) is Count c)) return;
		if (--c.N == 0) { Drop(*(int*)count); Drop(c.Obj); Free((void*)c.Target); }
		*(int*)count = 0;
	}
	internal static void CopyShared(void* dst, void* src)
	{
		AddRef((byte*)src + 4);
		Release((byte*)dst + 4);
		*(int*)dst = *(int*)src; ((int*)dst)[1] = ((int*)src)[1];
	}

	// strings held in 28-byte blocks (ustring16 / ManagedBlock28): int string handle @0
	internal static string Text(void* block) => block == null ? "" : Get(*(int*)block) as string ?? "";
	internal static void SetText(void* block, string s) { if (*(int*)block != 0) Drop(*(int*)block); *(int*)block = Put(s ?? ""); }
	internal static void* NewText(string s, int size = 28) { void* b = Alloc(size); SetText(b, s); return b; }
}
