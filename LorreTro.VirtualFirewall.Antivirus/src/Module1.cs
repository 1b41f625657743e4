/*
 * Hand-rolled helpers over raw native memory: a wide-character string, a narrow string, a growable
 * vector of wide strings, registry and file handle holders, and a few COM callback and
 * notification objects. Each one reads and writes fields at fixed byte offsets instead of through
 * typed members. A wide string keeps its text at offset 0, its length at 16 and its capacity at
 * 20. A capacity of 7 means the characters sit inline, and 8 or more means offset 0 holds a heap
 * pointer. Most string and vector methods rely on that layout, and every reset writes capacity 7,
 * length 0 and an empty terminator before the string is reused.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using NativeInterop;

internal partial class Module1
{
	/// <summary>
	/// Constructs b as an empty inline string first, so the copy starts from a valid state, then
	/// copies all of _Right into it; the uint.MaxValue count means to the end of the source.
	/// </summary>
	[SpecialName]
	internal unsafe static WideString* ResetAndCopy(WideString* b, WideString* _Right)
	{
		*(int*)((byte*)b + 20) = 7;
		*(int*)((byte*)b + 16) = 0;
		*(short*)b = 0;
		AssignSubstring(b, _Right, 0u, uint.MaxValue);
		return b;
	}

	internal unsafe static int DeleteFile(char* lpFileName)
	{
		return DeleteFileW(lpFileName);
	}

	internal unsafe static int MoveFile(char* lpExistingFileName, char* lpNewFileName)
	{
		return MoveFileW(lpExistingFileName, lpNewFileName);
	}

	/// <summary>
	/// Both this and DuplicateString forward to the same full-range substring copy from offset 0.
	/// </summary>
	internal unsafe static WideString* CopyString(WideString* b, WideString* _Right)
	{
		return CopySubstring(b, _Right, 0u, uint.MaxValue);
	}

	internal unsafe static WideString* DuplicateString(WideString* b, WideString* _Right)
	{
		return CopySubstring(b, _Right, 0u, uint.MaxValue);
	}

	/// <summary>
	/// Returns true only when _Ptr points into b's used characters, from the first character up to
	/// but not including index length; a pointer at the terminator counts as outside.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsWidePointerInBuffer(WideString* b, char* _Ptr)
	{
		if (_Ptr != null)
		{
			char* data;
			// Capacity 8 or more means the characters live on the heap through the pointer at
			// offset 0; below that the struct's own bytes hold them.
			if (8u <= *(uint*)((byte*)b + 20))
			{
				data = *(char**)b;
			}
			else
			{
				data = (char*)b;
			}
			if (data <= _Ptr && data + *(int*)((byte*)b + 16) > _Ptr)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Reads the character count kept at offset 16, which excludes the terminator.
	/// </summary>
	internal unsafe static uint GetLength(WideString* b)
	{
		return (uint)(*(int*)((byte*)b + 16));
	}

	/// <summary>
	/// The count is in characters, so shifting left by one turns it into bytes for memmove; memmove
	/// allows the two ranges to overlap.
	/// </summary>
	internal unsafe static char* wmemmove(char* _S1, char* _S2, uint _N)
	{
		return (char*)memmove(_S1, _S2, _N << 1);
	}

	internal unsafe static char* MoveWideChars(char* _First1, char* _First2, uint _Count)
	{
		return (char*)memmove(_First1, _First2, _Count << 1);
	}

	internal unsafe static uint GetMaxCharCount(WideCharAllocator* b)
	{
		return 2147483647u;
	}

	internal unsafe static uint GetMaxStringLength(WideString* b)
	{
		return 2147483646u;
	}

	internal unsafe static char* AllocateWideBuffer(WideCharAllocator* b, uint _Count)
	{
		return AllocateChars(_Count, null);
	}

	/// <summary>
	/// Counts characters up to the first zero, like wcslen; an empty string gives 0 without
	/// entering the loop.
	/// </summary>
	internal unsafe static uint GetWideLength(char* _First)
	{
		char* ptr = _First;
		if (*_First != '\0')
		{
			do
			{
				ptr++;
			}
			while (*ptr != '\0');
		}
		return (uint)(ptr - _First);
	}

	/// <summary>
	/// Measures _Ptr up to its zero terminator and assigns exactly that many characters, so the
	/// terminator itself is not copied as data.
	/// </summary>
	internal unsafe static WideString* AssignWideString(WideString* b, char* _Ptr)
	{
		char* ptr = _Ptr;
		if (*_Ptr != '\0')
		{
			do
			{
				ptr++;
			}
			while (*ptr != '\0');
		}
		uint num = (uint)(ptr - _Ptr);
		return AssignWideChars(b, _Ptr, num);
	}

	/// <summary>
	/// Unlike AssignWideString, this first puts b into the empty inline state, so it suits memory
	/// that holds no string yet; calling it on a heap-backed string drops that pointer without
	/// freeing it.
	/// </summary>
	internal unsafe static WideString* ResetAndAssign(WideString* b, char* _Ptr)
	{
		*(int*)((byte*)b + 20) = 7;
		*(int*)((byte*)b + 16) = 0;
		*(short*)b = 0;
		char* ptr = _Ptr;
		if (*_Ptr != '\0')
		{
			do
			{
				ptr++;
			}
			while (*ptr != '\0');
		}
		uint num = (uint)(ptr - _Ptr);
		AssignWideChars(b, _Ptr, num);
		return b;
	}

	internal unsafe static char* ToOleString(char* lp)
	{
		return lp;
	}

	internal static uint GetVersionTag()
	{
		return 3u;
	}

	/// <summary>
	/// Frees the heap block only when capacity shows one is in use, then returns b to the empty
	/// inline state so a second call does not free again.
	/// </summary>
	internal unsafe static void FreeAndReset(WideString* b)
	{
		if (8u <= *(uint*)((byte*)b + 20))
		{
			delete(*(void**)b);
		}
		*(int*)((byte*)b + 20) = 7;
		*(int*)((byte*)b + 16) = 0;
		*(short*)b = 0;
	}

	internal unsafe static AllocatorPair* AttachAllocator(AllocatorPair* b, WideCharAllocator* _Al)
	{
		return b;
	}

	internal unsafe static WideCharAllocator* GetAllocator(WideCharAllocator* b)
	{
		return b;
	}

	internal unsafe static void ReleaseAllocator(AllocatorPair* b)
	{
	}

	internal unsafe static void DeallocateBuffer(WideCharAllocator* b, char* _Ptr, uint __unnamed001)
	{
		delete(_Ptr);
	}

	internal unsafe static void CopyWideChar(char* _Left, char* _Right)
	{
		*(ushort*)_Left = *(ushort*)_Right;
	}

	/// <summary>
	/// Updates the length and writes a terminator at the new end; the caller must keep _Newsize
	/// within capacity, because nothing is checked here.
	/// </summary>
	internal unsafe static void SetLength(WideString* b, uint _Newsize)
	{
		*(int*)((byte*)b + 16) = (int)_Newsize;
		char* ptr;
		if (8u <= *(uint*)((byte*)b + 20))
		{
			ptr = *(char**)b;
		}
		else
		{
			ptr = (char*)b;
		}
		ptr[_Newsize] = '\0';
	}

	/// <summary>
	/// Marks b empty and inline without freeing anything, so it only fits freshly allocated or
	/// moved-from memory.
	/// </summary>
	internal unsafe static WideString* SetEmpty(WideString* b)
	{
		*(int*)((byte*)b + 20) = 7;
		*(int*)((byte*)b + 16) = 0;
		*(short*)b = 0;
		return b;
	}

	/// <summary>
	/// Non-positive values pass through unchanged, so 0 stays 0. Positive codes keep their low 16
	/// bits and gain the 0x80070000 prefix, for example 2 becomes 0x80070002.
	/// </summary>
	internal static int HRESULT_FROM_WIN32(uint x)
	{
		uint num = (((int)x <= 0) ? x : ((x & 0xFFFF) | 0x80070000u));
		return (int)num;
	}

	internal unsafe static IBindStatusCallback* AsBindStatusCallback(IBindStatusCallback* b)
	{
		return b;
	}

	/// <summary>
	/// Increments the reference count at offset 4 without any locking and returns the new value.
	/// </summary>
	internal unsafe static uint AddRef(CBSCallbackImpl* b)
	{
		uint num = (uint)(*(int*)((byte*)b + 4) + 1);
		*(int*)((byte*)b + 4) = (int)num;
		return num;
	}

	/// <summary>
	/// Only lowers the count at offset 4 and returns it; nothing in this method frees the object
	/// when the count reaches zero.
	/// </summary>
	internal unsafe static uint Release(CBSCallbackImpl* b)
	{
		uint num = (uint)(*(int*)((byte*)b + 4) - 1);
		*(int*)((byte*)b + 4) = (int)num;
		return num;
	}

	internal unsafe static int OnStartBinding(CBSCallbackImpl* b, uint c, IBinding* d)
	{
		return 0;
	}

	/// <summary>
	/// Returns this fixed failure code instead of filling c; the other callback methods all report
	/// 0.
	/// </summary>
	internal unsafe static int GetPriority(CBSCallbackImpl* b, int* c)
	{
		return -2147467263;
	}

	internal unsafe static int OnLowResource(CBSCallbackImpl* b, uint c)
	{
		return 0;
	}

	internal unsafe static int OnStopBinding(CBSCallbackImpl* b, int c, char* d)
	{
		return 0;
	}

	internal unsafe static int GetBindInfo(CBSCallbackImpl* b, uint* c, _tagBINDINFO* d)
	{
		return 0;
	}

	internal unsafe static int OnDataAvailable(CBSCallbackImpl* b, uint c, uint d, tagFORMATETC* e, tagSTGMEDIUM* f)
	{
		return 0;
	}

	internal unsafe static int OnObjectAvailable(CBSCallbackImpl* b, _GUID* c, IUnknown* d)
	{
		return 0;
	}

	internal unsafe static int SendMessage(HWND__* hWnd, uint Msg, uint wParam, int lParam)
	{
		return SendMessageW(hWnd, Msg, wParam, lParam);
	}

	/// <summary>
	/// Compares the two 16-byte values byte by byte and returns 1 when every byte matches, else 0,
	/// so it works on any alignment.
	/// </summary>
	internal unsafe static int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
	{
		byte* left = (byte*)rguid1;
		byte* right = (byte*)rguid2;
		for (int i = 0; i < 16; i++)
		{
			if (left[i] != right[i])
			{
				return 0;
			}
		}
		return 1;
	}

	internal unsafe static IUnknown* AsUnknown(IUnknown* b)
	{
		return b;
	}

	/// <summary>
	/// Converts s to an ANSI copy in unmanaged memory, measures it up to the zero byte, and copies
	/// those bytes into os.
	/// </summary>
	internal unsafe static void SetNarrowString(string s, NarrowString* os)
	{
		IntPtr intPtr = Marshal.StringToHGlobalAnsi(s);
		sbyte* ptr = (sbyte*)intPtr.ToPointer();
		sbyte* end = ptr;
		if (*ptr != 0)
		{
			do
			{
				end++;
			}
			while (*end != 0);
		}
		int length = (int)(end - ptr);
		AssignNarrowChars(os, ptr, (uint)length);
		// The HGlobal copy must be freed after the assignment, because os keeps its own copy of
		// the bytes.
		IntPtr copy = new IntPtr(ptr);
		Marshal.FreeHGlobal(copy);
	}

	/// <summary>
	/// Same flow as SetNarrowString, but the marshalled copy is UTF-16 and is assigned as wide
	/// characters.
	/// </summary>
	internal unsafe static void SetWideString(string s, WideString* os)
	{
		IntPtr intPtr = Marshal.StringToHGlobalUni(s);
		char* ptr = (char*)intPtr.ToPointer();
		char* end = ptr;
		if (*ptr != '\0')
		{
			do
			{
				end++;
			}
			while (*end != '\0');
		}
		uint length = (uint)(end - ptr);
		AssignWideChars(os, ptr, length);
		IntPtr copy = new IntPtr(ptr);
		Marshal.FreeHGlobal(copy);
	}

	/// <summary>
	/// Returns true for entries the caller should pass over: a name that is the single code 46, or
	/// 46 twice, before its terminator, or attributes with bit 1024 or bit 16 set.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsSkippableEntry(_WIN32_FIND_DATAW* FindFileData)
	{
		// The name field begins at byte offset 44 of the find data, and offsets 46 and 48 are its
		// second and third characters.
		if (46 == *(ushort*)((byte*)FindFileData + 44L))
		{
			ushort second = *(ushort*)((byte*)FindFileData + 46L);
			if (second == 0)
			{
				return true;
			}
			if (second == 46 && *(ushort*)((byte*)FindFileData + 48L) == 0)
			{
				return true;
			}
		}
		// The attributes are the first 32 bits of the find data; bit 1024 is tested before bit 16.
		uint num = *(uint*)FindFileData;
		if ((num & 1024u) == 1024u)
		{
			return true;
		}
		return (num & 16u) == 16u;
	}

	/// <summary>
	/// Mirrors IsSkippableEntry but returns true only when bit 16 is set and neither the name check
	/// nor bit 1024 excluded the entry.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsDirectoryEntry(_WIN32_FIND_DATAW* FindFileData)
	{
		if (46 == *(ushort*)((byte*)FindFileData + 44L))
		{
			ushort second = *(ushort*)((byte*)FindFileData + 46L);
			if (second == 0)
			{
				return false;
			}
			if (second == 46 && *(ushort*)((byte*)FindFileData + 48L) == 0)
			{
				return false;
			}
		}
		uint num = *(uint*)FindFileData;
		if ((num & 1024u) == 1024u)
		{
			return false;
		}
		return (num & 16u) == 16u;
	}

	/// <summary>
	/// Despite the name this assigns rather than appends, the same as AssignNarrow: it measures
	/// _Ptr up to its zero byte and replaces b's contents.
	/// </summary>
	internal unsafe static NarrowString* AppendNarrow(NarrowString* b, sbyte* _Ptr)
	{
		sbyte* ptr = _Ptr;
		if (0 != *_Ptr)
		{
			do
			{
				ptr++;
			}
			while (0 != *ptr);
		}
		int num = (int)(ptr - _Ptr);
		return AssignNarrowChars(b, _Ptr, (uint)num);
	}

	internal unsafe static RegistryKeyHolder* SetKeyHandle(RegistryKeyHolder* b, HKEY__* h)
	{
		*(HKEY__**)b = h;
		return b;
	}

	internal unsafe static HKEY__* GetKeyHandle(RegistryKeyHolder* b)
	{
		return *(HKEY__**)b;
	}

	/// <summary>
	/// Closes the stored key only when it is non-null and then nulls it, so repeated calls are
	/// harmless; CloseRegistryKey behaves identically.
	/// </summary>
	internal unsafe static void CloseKey(RegistryKeyHolder* b)
	{
		HKEY__* handle = *(HKEY__**)b;
		if (handle != null)
		{
			RegCloseKey(handle);
			*(HKEY__**)b = null;
		}
	}

	internal unsafe static void CloseRegistryKey(RegistryKeyHolder* b)
	{
		HKEY__* handle = *(HKEY__**)b;
		if (handle != null)
		{
			RegCloseKey(handle);
			*(HKEY__**)b = null;
		}
	}

	internal unsafe static void NoOpDispose(RegistryKeyGuard* b)
	{
	}

	/// <summary>
	/// Closes the handle passed in, not one stored in b, and does not check for null.
	/// </summary>
	internal unsafe static void CloseKeyHandle(RegistryKeyGuard* b, HKEY__* handle)
	{
		RegCloseKey(handle);
	}

	internal unsafe static WideString* IdentityString(WideString* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Narrow counterpart of IsWidePointerInBuffer; the narrow string holds 16 bytes inline, so the
	/// heap test uses 16 instead of 8.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNarrowPointerInBuffer(NarrowString* b, sbyte* _Ptr)
	{
		if (_Ptr != null)
		{
			sbyte* data;
			if (16u <= *(uint*)((byte*)b + 20))
			{
				data = *(sbyte**)b;
			}
			else
			{
				data = (sbyte*)b;
			}
			if (data <= _Ptr && data + *(int*)((byte*)b + 16) > _Ptr)
			{
				return true;
			}
		}
		return false;
	}

	internal unsafe static uint GetNarrowLength(sbyte* _First)
	{
		sbyte* ptr = _First;
		if (0 != *_First)
		{
			do
			{
				ptr++;
			}
			while (0 != *ptr);
		}
		return (uint)(int)(ptr - _First);
	}

	internal unsafe static NarrowString* AssignNarrow(NarrowString* b, sbyte* _Ptr)
	{
		sbyte* ptr = _Ptr;
		if (0 != *_Ptr)
		{
			do
			{
				ptr++;
			}
			while (0 != *ptr);
		}
		int num = (int)(ptr - _Ptr);
		return AssignNarrowChars(b, _Ptr, (uint)num);
	}

	internal unsafe static uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, char* lpBuffer, uint nSize, sbyte** Arguments)
	{
		return FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
	}

	/// <summary>
	/// The name prefix is a wide string stored at offset 4 inside the LogHelper, and it is replaced
	/// by szNamePrefix measured up to its terminator.
	/// </summary>
	internal unsafe static void SetNamePrefix(LogHelper* b, char* szNamePrefix)
	{
		char* ptr = szNamePrefix;
		if (0 != *szNamePrefix)
		{
			do
			{
				ptr++;
			}
			while (0 != *ptr);
		}
		uint num = (uint)(ptr - szNamePrefix);
		AssignWideChars((WideString*)((byte*)b + 4), szNamePrefix, num);
	}

	/// <summary>
	/// The log file handle sits at offset 32 with -1 meaning none; after closing it is set back to
	/// -1 so it cannot be closed twice.
	/// </summary>
	internal unsafe static void CloseLogHandle(LogHelper* b)
	{
		int handle = *(int*)((byte*)b + 32);
		if (handle != -1)
		{
			CloseHandle((void*)handle);
			*(int*)((byte*)b + 32) = -1;
		}
	}

	/// <summary>
	/// Closes any current handle before storing h, so the holder never leaks the previous one; -1
	/// means empty.
	/// </summary>
	internal unsafe static void* ReplaceHandle(FileHandleHolder* b, void* h)
	{
		int handle = *(int*)b;
		if (handle != -1)
		{
			CloseHandle((void*)handle);
			*(int*)b = -1;
		}
		*(void**)b = h;
		return h;
	}

	/// <summary>
	/// A vector holds three pointers: begin at 0, end at 4 and end of capacity at 8. All zero means
	/// an empty vector with no storage.
	/// </summary>
	internal unsafe static WideStringVector* InitVector(WideStringVector* b)
	{
		*(int*)b = 0;
		*(int*)((byte*)b + 4L) = 0;
		*(int*)((byte*)b + 8L) = 0;
		return b;
	}

	internal unsafe static void ReleaseVector(WideStringVector* b)
	{
		DestroyVector(b);
	}

	/// <summary>
	/// Begin and end iterators are copies of the vector's begin and end pointers.
	/// </summary>
	internal unsafe static WideStringIterator* GetBeginIterator(WideStringVector* b, WideStringIterator* c)
	{
		*(int*)c = *(int*)b;
		return c;
	}

	internal unsafe static WideStringIterator* GetEndIterator(WideStringVector* b, WideStringIterator* c)
	{
		*(int*)c = *(int*)((byte*)b + 4L);
		return c;
	}

	/// <summary>
	/// Appends a copy of _Val by building it in place at the end pointer, then moving the end
	/// pointer forward by one 28-byte element.
	/// </summary>
	internal unsafe static void PushBackElement(WideStringVector* b, WideString* _Val)
	{
		WideString* last = *(WideString**)((byte*)b + 4);
		// When _Val lies inside this vector's own storage, growing could move the storage away
		// under it, so this branch keeps an index instead of the pointer.
		if (*(WideString**)b <= _Val && _Val < last)
		{
			// Example: begin at 1000 and _Val at 1056 gives index (1056 - 1000) / 28 = 2.
			long index = ((byte*)_Val - *(byte**)b) / 28;
			// Storage is full when end equals end of capacity, so one more slot is reserved before
			// anything is written.
			if (last == *(WideString**)((byte*)b + 8))
			{
				ReserveExtra(b, 1u);
			}
			// Rebuilds the source pointer from the possibly new begin pointer, so the copy reads
			// the element itself and not the freed old block.
			WideString* source = (WideString*)(*(byte**)b + index * 28);
			WideString* dest = *(WideString**)((byte*)b + 4);
			WideString* slot = dest;
			bool constructed = false;
			try
			{
				if (dest != null)
				{
					*(int*)((byte*)dest + 20) = 7;
					*(int*)((byte*)dest + 16) = 0;
					*(short*)dest = 0;
					AssignSubstring(dest, source, 0u, uint.MaxValue);
				}
				constructed = true;
			}
			finally
			{
				// If the copy threw, the partly built slot is released and the end pointer is left
				// as it was.
				if (!constructed)
				{
					delete(slot, dest);
				}
			}
			*(int*)((byte*)b + 4L) = *(int*)((byte*)b + 4L) + 28;
		}
		else
		{
			// For an outside value only the capacity matters, since reallocation cannot move _Val.
			if (last == *(WideString**)((byte*)b + 8))
			{
				ReserveExtra(b, 1u);
			}
			WideString* dest = *(WideString**)((byte*)b + 4);
			WideString* slot = dest;
			bool constructed = false;
			try
			{
				if (dest != null)
				{
					*(int*)((byte*)dest + 20) = 7;
					*(int*)((byte*)dest + 16) = 0;
					*(short*)dest = 0;
					AssignSubstring(dest, _Val, 0u, uint.MaxValue);
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					delete(slot, dest);
				}
			}
			*(int*)((byte*)b + 4L) = *(int*)((byte*)b + 4L) + 28;
		}
	}

	/// <summary>
	/// Two iterators are equal when their 32-bit position values match.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EqualsIterator(WideStringConstIterator* b, WideStringConstIterator* _Right)
	{
		return *(int*)b == *(int*)_Right;
	}

	/// <summary>
	/// True when _Ptr lies between begin, inclusive, and end, exclusive.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsPointerInRange(WideStringVector* b, WideString* _Ptr)
	{
		return *(WideString**)b <= _Ptr && _Ptr < *(WideString**)((byte*)b + 4);
	}

	/// <summary>
	/// Empties each element, freeing any heap text, then frees the block itself and zeroes all
	/// three pointers; a vector with null begin is just zeroed.
	/// </summary>
	internal unsafe static void DestroyVector(WideStringVector* b)
	{
		if (*(int*)b != 0)
		{
			OrphanIterators((_Container_base0*)b);
			WideString* last = *(WideString**)((byte*)b + 4);
			WideString* current = *(WideString**)b;
			if (current != last)
			{
				do
				{
					if (8u <= *(uint*)((byte*)current + 20))
					{
						delete(*(void**)current);
					}
					*(int*)((byte*)current + 20) = 7;
					*(int*)((byte*)current + 16) = 0;
					*(short*)current = 0;
					// Elements are laid out 28 bytes apart, so the walk steps by that size until
					// it reaches end.
					current = (WideString*)((byte*)current + 28);
				}
				while (current != last);
			}
			delete(*(void**)b);
		}
		*(int*)b = 0;
		*(int*)((byte*)b + 4L) = 0;
		*(int*)((byte*)b + 8L) = 0;
	}

	internal unsafe static void NoOpAssignRange(WideStringVector* b, WideString* c, WideString* d)
	{
	}

	internal unsafe static StringVectorAllocated* InitVectorWithAllocator(StringVectorAllocated* b, StringVectorAllocator* _Al)
	{
		*(int*)b = 0;
		*(int*)((byte*)b + 4L) = 0;
		*(int*)((byte*)b + 8L) = 0;
		return b;
	}

	internal unsafe static void NoOpDestroy(StringVectorAllocated* b)
	{
	}

	internal unsafe static WideStringIterator* MakeIterator(WideStringIterator* b, WideString* _Parg, _Container_base0* _Pvector)
	{
		*(WideString**)b = _Parg;
		return b;
	}

	internal unsafe static void NoOpAssignAllocator(WideStringConstIterator* b, WideStringConstIterator* c)
	{
	}

	/// <summary>
	/// Counts whole elements: for example, 84 bytes between begin and end of capacity gives 84 / 28
	/// = 3.
	/// </summary>
	internal unsafe static uint GetCapacity(WideStringVector* b)
	{
		return (uint)((*(int*)((byte*)b + 8L) - *(int*)b) / 28);
	}

	internal unsafe static uint GetSize(WideStringVector* b)
	{
		return (uint)((*(int*)((byte*)b + 4L) - *(int*)b) / 28);
	}

	internal unsafe static uint GetMaxElementCount(WideStringVector* b)
	{
		return 153391689u;
	}

	internal unsafe static void DestroyRange(WideStringVector* b, WideString* _First, WideString* _Last)
	{
		WideString* ptr = _First;
		if (_First != _Last)
		{
			do
			{
				if (8u <= (uint)(*(int*)((byte*)ptr + 20L)))
				{
					delete(*(void**)ptr);
				}
				*(int*)((byte*)ptr + 20L) = 7;
				*(int*)((byte*)ptr + 16L) = 0;
				*(short*)ptr = 0;
				ptr = (WideString*)((byte*)ptr + 28);
			}
			while (ptr != _Last);
		}
	}

	/// <summary>
	/// Grows by half again. Capacity 10 gives 10 + 5 = 15, and a request for 20 raises the result
	/// to 20.
	/// </summary>
	internal unsafe static uint GetGrowthCapacity(WideStringVector* b, uint _Count)
	{
		uint grown;
		uint capacity = (uint)((*(int*)((byte*)b + 8L) - *(int*)b) / 28);
		uint half = capacity >> 1;
		// If adding half would pass the element limit, the grown value becomes 0, so _Count alone
		// decides the result.
		if (153391689u - half < capacity ? true : false)
		{
			grown = 0u;
		}
		else
		{
			grown = half + capacity;
		}
		uint result = grown;
		if (grown < _Count)
		{
			result = _Count;
		}
		return result;
	}

	internal unsafe static void DeallocateElements(StringVectorAllocator* b, WideString* _Ptr, uint __unnamed001)
	{
		delete(_Ptr);
	}

	internal unsafe static WideStringConstIterator* MakeIteratorView(WideStringConstIterator* b, WideString* _Parg, _Container_base0* _Pvector)
	{
		*(WideString**)b = _Parg;
		return b;
	}

	internal unsafe static WideString* AllocateElements(StringVectorAllocator* b, uint _Count)
	{
		return AllocateStrings(_Count, null);
	}

	internal unsafe static WideString* IdentityElement(WideString* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Builds a string in place at _Pdest as an empty inline string and then copies _Src; a null
	/// _Pdest skips the build.
	/// </summary>
	internal unsafe static void ConstructCopy(StringVectorAllocator* _Alval, WideString* _Pdest, WideString* _Src)
	{
		WideString* ptr = _Pdest;
		bool flag = false;
		try
		{
			if (_Pdest != null)
			{
				*(int*)((byte*)_Pdest + 20) = 7;
				*(int*)((byte*)_Pdest + 16) = 0;
				*(short*)_Pdest = 0;
				AssignSubstring(_Pdest, _Src, 0u, uint.MaxValue);
			}
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete(ptr, _Pdest);
			}
		}
	}

	internal unsafe static WideString* UninitCopyRange(WideStringVector* b, WideString* _First, WideString* _Last, WideString* _Ptr)
	{
		_Nonscalar_ptr_iterator_tag nonscalar_ptr_iterator_tag = default(_Nonscalar_ptr_iterator_tag);
		// The vector's allocator sits at offset 12, just after the three pointers.
		return UninitializedCopy(_First, _Last, _Ptr, (StringVectorAllocator*)((byte*)b + 12L), 0, nonscalar_ptr_iterator_tag);
	}

	internal unsafe static void DestroyRangeWithAllocator(WideString* _First, WideString* _Last, StringVectorAllocator* _Al)
	{
		WideString* ptr = _First;
		if (_First != _Last)
		{
			do
			{
				if (8u <= (uint)(*(int*)((byte*)ptr + 20L)))
				{
					delete(*(void**)ptr);
				}
				*(int*)((byte*)ptr + 20L) = 7;
				*(int*)((byte*)ptr + 16L) = 0;
				*(short*)ptr = 0;
				ptr = (WideString*)((byte*)ptr + 28);
			}
			while (ptr != _Last);
		}
	}

	/// <summary>
	/// Linear search that returns the first element whose text equals _Val's, or _Last when none
	/// matches.
	/// </summary>
	internal unsafe static WideString* FindInRange(WideString* _First, WideString* _Last, WideString* _Val)
	{
		if (_First != _Last)
		{
			do
			{
				uint length = *(uint*)((byte*)_Val + 16);
				char* data;
				if (8u <= *(uint*)((byte*)_Val + 20))
				{
					data = *(char**)_Val;
				}
				else
				{
					data = (char*)_Val;
				}
				// _Val's character pointer is chosen from its capacity on each pass, and a compare
				// result of 0 means equal.
				if (CompareWithChars(_First, 0u, *(uint*)((byte*)_First + 16), data, length) == 0)
				{
					break;
				}
				_First = (WideString*)((byte*)_First + 28);
			}
			while (_First != _Last);
		}
		return _First;
	}

	internal unsafe static WideStringIterator* SetIteratorPointer(WideStringIterator* _Iter, WideString* _Right)
	{
		*(WideString**)_Iter = _Right;
		return _Iter;
	}

	internal unsafe static WideString* IdentityPointer(WideString* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void ConstructElementAt(StringVectorAllocator* b, WideString* _Ptr, WideString* _Val)
	{
		WideString* ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)((byte*)_Ptr + 20) = 7;
				*(int*)((byte*)_Ptr + 16) = 0;
				*(short*)_Ptr = 0;
				AssignSubstring(_Ptr, _Val, 0u, uint.MaxValue);
			}
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete(ptr, _Ptr);
			}
		}
	}

	internal unsafe static WideString* UninitCopyElements(WideString* _First, WideString* _Last, WideString* _Dest, StringVectorAllocator* _Al)
	{
		_Nonscalar_ptr_iterator_tag nonscalar_ptr_iterator_tag = default(_Nonscalar_ptr_iterator_tag);
		return UninitializedCopy(_First, _Last, _Dest, _Al, 0, nonscalar_ptr_iterator_tag);
	}

	internal unsafe static _Nonscalar_ptr_iterator_tag GetIteratorTag(WideString* b, WideString* c)
	{
		return default(_Nonscalar_ptr_iterator_tag);
	}

	internal unsafe static void DestroyRangeWithAllocator(WideString* _First, WideString* _Last, StringVectorAllocator* _Al, _Nonscalar_ptr_iterator_tag __unnamed003)
	{
		if (_First != _Last)
		{
			do
			{
				if (8u <= (uint)(*(int*)((byte*)_First + 20L)))
				{
					delete(*(void**)_First);
				}
				*(int*)((byte*)_First + 20L) = 7;
				*(int*)((byte*)_First + 16L) = 0;
				*(short*)_First = 0;
				_First = (WideString*)((byte*)_First + 28);
			}
			while (_First != _Last);
		}
	}

	internal unsafe static WideStringIterator* AssignIteratorPointer(WideStringIterator* b, WideString* _Right)
	{
		*(WideString**)b = _Right;
		return b;
	}

	internal unsafe static WideString* GetIteratorPointer(WideStringIterator* b)
	{
		return *(WideString**)b;
	}

	internal unsafe static WideString* GetNullPointer(WideString* b)
	{
		return null;
	}

	internal unsafe static void DestroyAndReset(StringVectorAllocator* _Alval, WideString* _Pdest)
	{
		if (8u <= (uint)(*(int*)((byte*)_Pdest + 20L)))
		{
			delete(*(void**)_Pdest);
		}
		*(int*)((byte*)_Pdest + 20L) = 7;
		*(int*)((byte*)_Pdest + 16L) = 0;
		*(short*)_Pdest = 0;
	}

	internal unsafe static void ResetElement(StringVectorAllocator* b, WideString* _Ptr)
	{
		if (8u <= (uint)(*(int*)((byte*)_Ptr + 20L)))
		{
			delete(*(void**)_Ptr);
		}
		*(int*)((byte*)_Ptr + 20L) = 7;
		*(int*)((byte*)_Ptr + 16L) = 0;
		*(short*)_Ptr = 0;
	}

	/// <summary>
	/// Like ConstructCopy, but the copy goes through AssignString instead of a full-range substring
	/// copy.
	/// </summary>
	internal unsafe static void ConstructAssign(StringVectorAllocator* _Alval, WideString* _Pdest, WideString* _Src)
	{
		WideString* ptr = _Pdest;
		bool flag = false;
		try
		{
			if (_Pdest != null)
			{
				*(int*)((byte*)_Pdest + 20) = 7;
				*(int*)((byte*)_Pdest + 16) = 0;
				*(short*)_Pdest = 0;
				AssignString(_Pdest, _Src);
			}
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete(ptr, _Pdest);
			}
		}
	}

	internal unsafe static void ResetValue(WideString* _Ptr)
	{
		if (8u <= (uint)(*(int*)((byte*)_Ptr + 20L)))
		{
			delete(*(void**)_Ptr);
		}
		*(int*)((byte*)_Ptr + 20L) = 7;
		*(int*)((byte*)_Ptr + 16L) = 0;
		*(short*)_Ptr = 0;
	}

	/// <summary>
	/// Empties the string, freeing any heap text, then frees b itself only when bit 0 of c is set;
	/// b is returned either way.
	/// </summary>
	internal unsafe static void* ReleaseString(WideString* b, uint c)
	{
		if (8u <= (uint)(*(int*)((byte*)b + 20L)))
		{
			delete(*(void**)b);
		}
		*(int*)((byte*)b + 20L) = 7;
		*(int*)((byte*)b + 16L) = 0;
		*(short*)b = 0;
		if (0u != (c & 1u))
		{
			delete(b);
		}
		return b;
	}

	internal unsafe static void ConstructStringAt(StringVectorAllocator* b, WideString* _Ptr, WideString* _Val)
	{
		WideString* ptr = _Ptr;
		bool flag = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)((byte*)_Ptr + 20) = 7;
				*(int*)((byte*)_Ptr + 16) = 0;
				*(short*)_Ptr = 0;
				AssignString(_Ptr, _Val);
			}
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				delete(ptr, _Ptr);
			}
		}
	}

	internal unsafe static char* wcsstr(char* _Str, char* _SubStr)
	{
		return FindWideSubstring(_Str, _SubStr);
	}

	/// <summary>
	/// The count at offset 4 is changed only while holding the critical section at offset 8, so
	/// concurrent increments are not lost; the change and stream variants do the same.
	/// </summary>
	internal unsafe static uint IncrementNotifyRef(CSaviNotify* b)
	{
		_RTL_CRITICAL_SECTION* section = (_RTL_CRITICAL_SECTION*)((byte*)b + 8L);
		EnterCriticalSection(section);
		int num = *(int*)((byte*)b + 4) + 1;
		*(int*)((byte*)b + 4) = num;
		LeaveCriticalSection(section);
		return (uint)num;
	}

	/// <summary>
	/// Inverts the 1 or 0 from IsEqualGUID.
	/// </summary>
	internal unsafe static int GuidsNotEqual(_GUID* guidOne, _GUID* guidOther)
	{
		return (IsEqualGUID(guidOne, guidOther) == 0) ? 1 : 0;
	}

	internal unsafe static int GuidsEqual(_GUID* guidOne, _GUID* guidOther)
	{
		return IsEqualGUID(guidOne, guidOther);
	}

	internal unsafe static uint IncrementChangeRef(CChangeNotify* b)
	{
		_RTL_CRITICAL_SECTION* section = (_RTL_CRITICAL_SECTION*)((byte*)b + 8L);
		EnterCriticalSection(section);
		int num = *(int*)((byte*)b + 4) + 1;
		*(int*)((byte*)b + 4) = num;
		LeaveCriticalSection(section);
		return (uint)num;
	}

	internal unsafe static uint IncrementSeverityRef(CSeverityNotify* b)
	{
		_RTL_CRITICAL_SECTION* section = (_RTL_CRITICAL_SECTION*)((byte*)b + 8L);
		EnterCriticalSection(section);
		int num = *(int*)((byte*)b + 4) + 1;
		*(int*)((byte*)b + 4) = num;
		LeaveCriticalSection(section);
		return (uint)num;
	}

	/// <summary>
	/// Stores the current last-error value so that RestoreLastError can put it back after calls
	/// that overwrite it; the two must be used as a pair in that order.
	/// </summary>
	internal unsafe static GuardLastError* SaveLastError(GuardLastError* b)
	{
		*(int*)b = (int)GetLastError();
		return b;
	}

	internal unsafe static void RestoreLastError(GuardLastError* b)
	{
		SetLastError((uint)(*(int*)b));
	}

	internal unsafe static uint IncrementStreamRef(CSaviStream2* b)
	{
		_RTL_CRITICAL_SECTION* section = (_RTL_CRITICAL_SECTION*)((byte*)b + 8L);
		EnterCriticalSection(section);
		int num = *(int*)((byte*)b + 4) + 1;
		*(int*)((byte*)b + 4) = num;
		LeaveCriticalSection(section);
		return (uint)num;
	}

	/// <summary>
	/// Closes the open file handle at offset 36 if any, marks it -1 and stores the given path
	/// pointer at offset 32; the pointer is kept, not the text, so the caller's buffer must outlive
	/// its use.
	/// </summary>
	internal unsafe static int SetFilePath(CSaviStream2* b, char* pFilePath)
	{
		int handle = *(int*)((byte*)b + 36);
		if (handle != -1)
		{
			CloseHandle((void*)handle);
		}
		*(int*)((byte*)b + 36) = -1;
		*(char**)((byte*)b + 32) = pFilePath;
		return 0;
	}

	internal unsafe static ATL.CAtlException* SetHResult(ATL.CAtlException* b, int hr)
	{
		*(int*)b = hr;
		return b;
	}

	internal unsafe static int DestroyCriticalSection(ATL.CComCriticalSection* b)
	{
		DeleteCriticalSection((_RTL_CRITICAL_SECTION*)b);
		return 0;
	}

	/// <summary>
	/// Copies the BSTR by its byte length, so embedded zeros and odd byte counts carry over; a null
	/// source gives a null result.
	/// </summary>
	[SpecialName]
	internal unsafe static ATL.CComBSTR* CopyBstr(ATL.CComBSTR* b, ATL.CComBSTR* src)
	{
		char* source = *(char**)src;
		char* ptr;
		if (source == null)
		{
			ptr = null;
		}
		else
		{
			uint num = SysStringByteLen(source);
			ptr = SysAllocStringByteLen((sbyte*)source, num);
		}
		*(char**)b = ptr;
		// A null result from a non-null source means the allocation failed, and that is reported
		// by throwing rather than returning an empty copy.
		if (*(char**)src != null && ptr == null)
		{
			ThrowHResult(-2147024882);
		}
		return b;
	}

	/// <summary>
	/// Returns a new BSTR built from the stored one with the same byte length, or null when nothing
	/// is stored.
	/// </summary>
	internal unsafe static char* CloneBstr(ATL.CComBSTR* b)
	{
		char* source = *(char**)b;
		if (source == null)
		{
			return null;
		}
		uint num = SysStringByteLen(source);
		return SysAllocStringByteLen((sbyte*)source, num);
	}
}
