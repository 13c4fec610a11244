/*
 * Provides small tuple structs used as composite dictionary keys, and a project that keeps an
 * observable list of every object it creates per exact type. Parsed content is memoized:
 * getContent packs the cursor and any parse arguments into a key and passes a delegate to a cache
 * chosen by key type and result type. On a miss, the delegate creates the object, parses it from a
 * new reader at the cursor, and records the bytes it consumed as a span on the cursor's file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;

namespace ZViewer
{
	public struct Pair<Hd, Tl>
	{
		public Hd head; public Tl tail;
		public Pair(Hd hd, Tl tl) { head = hd; tail = tl; }
		/// <summary>
		/// Only the hash is overridden, so equality falls back to the struct's field-by-field
		/// ValueType.Equals. Head hash 2 and tail hash 5 give 63.
		/// </summary>
		public override int GetHashCode()
		{
			return head.GetHashCode() * 29 + tail.GetHashCode();
		}
	}
	
	public struct Triple<A0, A1, A2>
	{
		public A0 a0; public A1 a1; public A2 a2;
		public Triple(A0 a0, A1 a1, A2 a2) { this.a0 = a0; this.a1 = a1; this.a2 = a2; }
		public override int GetHashCode()
		{
			return (a0.GetHashCode() * 29 + a1.GetHashCode()) * 29 + a2.GetHashCode();
		}
	}
	
	/// <summary>
	/// An empty value returned by the argument-free create.
	/// </summary>
	public struct Unit {}
	
	public struct Tuple
	{
		public static Unit create() { return default(Unit); }
		public static Pair<A0, A1> create<A0, A1>(A0 arg0, A1 arg1) { return new Pair<A0, A1>(arg0, arg1); }
		public static Triple<A0, A1, A2> create<A0, A1, A2>(A0 arg0, A1 arg1, A2 arg2) { return new Triple<A0, A1, A2>(arg0, arg1, arg2); }
	}
	
	public class ZProject
	{
		private Dictionary<Type, object> _dataLists = new Dictionary<Type, object>();
		private Dictionary<Pair<Type, Type>, object> _caches = new Dictionary<Pair<Type, Type>, object>();
		private Dictionary<ZSimpleContentKey, object> _contentMap = new Dictionary<ZSimpleContentKey, object>();
		private ZModule _rom;
		public ZModule rom { get { return _rom; } set { _rom = value; } }
		
		public T create<T>()
			where T : new()
		{
			T rs = default(T) == null ? new T() : default(T);
			getDataList<T>().Add(rs);
			return rs;
		}

		public IEnumerable<T> getAll<T>()
		{
			return getDataList<T>();
		}

		/// <summary>
		/// Lists are keyed by the exact type argument, so getAll of a base type does not include
		/// objects created as a derived type.
		/// </summary>
		private ICollection<T> getDataList<T>()
		{
			object list;
			if(_dataLists.TryGetValue(typeof(T), out list))
				return (ICollection<T>)list;
			ICollection<T> newList = new ObservableCollection<T>();
			_dataLists[typeof(T)] = newList;
			return newList;
		}

		public T getContent<T>(ZCursor cursor) where T : IZContent, new()
		{
			// The key is the cursor alone. A second request for the same cursor and type returns
			// the first object without parsing again.
			return getFromCache(cursor, delegate { return createContent<T>(cursor); });
		}
		private T createContent<T>(ZCursor cursor) where T : IZContent, new()
		{
			var reader = new ZReadContext(cursor);
			int fileOffset = reader.currentOffset;
			var content = create<T>();
			content.parse(reader);
			int fileEndOffset = reader.currentOffset;
			// The span runs from the reader's start offset to where parsing stopped, and it links
			// the file region to the parsed object.
			cursor.file.addSpan(fileOffset, fileEndOffset, content);
			return content;
		}

		public T getContent<T, A1>(ZCursor cursor, A1 arg1) where T : IZContent<A1>, new()
		{
			// Keying on the cursor and argument together means one location parsed with two
			// different arguments yields two objects.
			return getFromCache(Tuple.create(cursor, arg1), delegate
			{
				var reader = new ZReadContext(cursor);
				int fileOffset = reader.currentOffset;
				var content = create<T>();
				content.parse(reader, arg1);
				int fileEndOffset = reader.currentOffset;
				cursor.file.addSpan(fileOffset, fileEndOffset, content);
				return content;
			});
		}

		public T getContent<T, A1, A2>(ZCursor cursor, A1 arg1, A2 arg2) where T : IZContent<A1, A2>, new()
		{
			return getFromCache(Tuple.create(cursor, arg1, arg2), delegate
			{
				var reader = new ZReadContext(cursor);
				int fileOffset = reader.currentOffset;
				var content = create<T>();
				content.parse(reader, arg1, arg2);
				int fileEndOffset = reader.currentOffset;
				cursor.file.addSpan(fileOffset, fileEndOffset, content);
				return content;
			});
		}
		
		public Res getFromCache<Arg, Res>(Arg arg, Func<Res> lazy)
		{
			var cache = getCache<Arg, Res>();
			return cache.get(arg, lazy);
		}

		/// <summary>
		/// Caches are separated by key type and result type, so requests for different content
		/// types at the same cursor do not collide.
		/// </summary>
		private Cache<Arg, Res> getCache<Arg, Res>()
		{
			var cacheKey = new Pair<Type, Type>(typeof(Arg), typeof(Res));
			object cache;
			if(_caches.TryGetValue(cacheKey, out cache))
				return (Cache<Arg, Res>)cache;
			var newCache = new Cache<Arg, Res>();
			_caches[cacheKey] = newCache;
			return newCache;
		}

		private class Cache<Arg, Res>
		{
			private Dictionary<Arg, Res> _cache = new Dictionary<Arg, Res>();
			public Res get(Arg arg, Func<Res> lazy)
			{
				Res res;
				if(_cache.TryGetValue(arg, out res))
					return res;
				// On a miss, the delegate runs first and its result is stored afterwards.
				res = lazy();
				_cache[arg] = res;
				return res;
			}
		}
	}
}
