/*
 * Static helpers shared across the game: string and dictionary guards, hex colors, clock and
 * interval text, currency scraping, reflection, hashing, shuffling, Resources loading of xml and
 * prefabs, transform and mesh searches, and geometry for rays, ground distance and projectile
 * arcs. The color helpers go through the private TryParseHexColor. TryParseValue and ToXmlText are
 * a matched text pair that FUtilExtensions uses for its typed attribute and child values. The mesh
 * helpers share GetMeshesRecursive, which pairs each mesh with its transform so bounds and ray
 * tests run in world space. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using UnityEngine;

// The game's general helpers: validity checks, colors, enums, time strings, xml and prefab loading, math.
public static class FUtil
{
	/// <summary>
	/// Tolerance used by EpsilonEqual, the projectile time floor, and the zero checks in FMinimap
	/// and FBuildableManager.
	/// </summary>
	public const float Epsilon = 0.0001f;

	public static readonly Color TransparentBlack = new Color(0f, 0f, 0f, 0f);

	public static bool Valid(this string str)
	{
		return !string.IsNullOrEmpty(str);
	}

	/// <summary>
	/// Works for any T that TryParseValue handles, not only enums; on failure val keeps its old
	/// value, so callers can preset a default.
	/// </summary>
	public static bool EnumTryParse<T>(this string str, ref T val)
	{
		object parsed;
		if (!TryParseValue(str, typeof(T), out parsed))
		{
			return false;
		}
		val = (T)parsed;
		return true;
	}

	/// <summary>
	/// A missing key, a null dictionary or a null key all give default(TValue), so a stored default
	/// and an absent entry look the same.
	/// </summary>
	public static TValue Get<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key)
	{
		TValue val;
		if (dict == null || key == null || !dict.TryGetValue(key, out val))
		{
			return default(TValue);
		}
		return val;
	}

	public static void Swap<T>(ref T a, ref T b)
	{
		T temp = a;
		a = b;
		b = temp;
	}

	public static bool EpsilonEqual(Vector3 a, Vector3 b)
	{
		// Each axis is checked on its own (a box test, not a distance), so points 0.0001 apart on
		// every axis still count as equal.
		return Mathf.Abs(a.x - b.x) <= Epsilon && Mathf.Abs(a.y - b.y) <= Epsilon && Mathf.Abs(a.z - b.z) <= Epsilon;
	}

	public static float smoothstep(float t)
	{
		// t is clamped first, so inputs outside 0..1 return 0 or 1; 0.25 gives 0.0625 * 2.5 =
		// 0.15625, and 0.5 stays 0.5.
		t = Mathf.Clamp01(t);
		return t * t * (3f - 2f * t);
	}

	public static int LerpIntRound(int a, int b, float t)
	{
		// t is not clamped, so 1.5 extrapolates past b; Mathf.RoundToInt sends halves to the even
		// integer, so (0, 5, 0.5) gives 2.
		return Mathf.RoundToInt(a + (b - a) * t);
	}

	public static string TrimPrefix(string str, string prefix)
	{
		// Ordinal match, so culture never matters; with no match or a null argument, str comes
		// back unchanged.
		if (str != null && prefix != null && str.StartsWith(prefix, StringComparison.Ordinal))
		{
			return str.Substring(prefix.Length);
		}
		return str;
	}

	public static void LogWarning(string message)
	{
		Debug.LogWarning(message);
	}

	public static void LogDebug(string message)
	{
		Debug.Log(message);
	}

	// "RRGGBB" or "RRGGBBAA"; without alpha the current alpha is kept, on bad text the current color is returned
	public static Color FromHex(Color current, string hex)
	{
		Color result;
		if (!TryParseHexColor(hex, current.a, out result))
		{
			return current;
		}
		return result;
	}

	public static Color ColorFromHex(string hex)
	{
		Color result;
		if (!TryParseHexColor(hex, 1f, out result))
		{
			Debug.LogWarning("FUtil.ColorFromHex: bad color '" + hex + "'");
			return Color.white;
		}
		return result;
	}

	/// <summary>
	/// Shared by FromHex and ColorFromHex; defaultAlpha is used only for the six-digit form, and
	/// color is left white on every false return.
	/// </summary>
	private static bool TryParseHexColor(string hex, float defaultAlpha, out Color color)
	{
		color = Color.white;
		if (!hex.Valid())
		{
			return false;
		}
		// Surrounding spaces and any leading '#' characters are dropped before the length check,
		// so ' #FF8000 ' is accepted.
		hex = hex.Trim().TrimStart('#');
		uint bits;
		// The length test keeps out three- or seven-digit strings, and HexNumber parsing rejects
		// any non-hex character or sign.
		if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bits))
		{
			return false;
		}
		if (hex.Length == 6)
		{
			// RRGGBB puts red in bits 16-23: 'FF8000' gives red 1, green 128/255 and blue 0.
			color = new Color(((bits >> 16) & 0xff) / 255f, ((bits >> 8) & 0xff) / 255f, (bits & 0xff) / 255f, defaultAlpha);
		}
		else
		{
			// RRGGBBAA keeps alpha in the low byte, so '00000080' is black at 128/255 alpha.
			color = new Color(((bits >> 24) & 0xff) / 255f, ((bits >> 16) & 0xff) / 255f, ((bits >> 8) & 0xff) / 255f, (bits & 0xff) / 255f);
		}
		return true;
	}

	// "1:05" below an hour, "2:03:04" from an hour on
	public static string FormatTime(float seconds)
	{
		// Fractions round up and negatives become 0, so 59.1 shows as 1:00, and 3725.2 becomes
		// 3726 = 1:02:06.
		int total = Mathf.Max(0, Mathf.CeilToInt(seconds));
		int hours = total / 3600;
		int minutes = (total / 60) % 60;
		int secs = total % 60;
		if (hours > 0)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", hours, minutes, secs);
		}
		return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}", minutes, secs);
	}

	// "1d 2h 3m 4s" without the zero parts; compact keeps only the two largest parts
	public static string TimeIntervalToDHMS(float seconds, bool compact)
	{
		int total = Mathf.Max(0, Mathf.CeilToInt(seconds));
		// Whole days, then hours, minutes and seconds within their unit; 90061 seconds gives 1, 1,
		// 1, 1.
		int[] values = new int[] { total / 86400, (total / 3600) % 24, (total / 60) % 60, total % 60 };
		string[] units = new string[] { "d", "h", "m", "s" };
		StringBuilder sb = new StringBuilder();
		int parts = 0;
		for (int i = 0; i < values.Length; i++)
		{
			// Zero parts are skipped before compact counts, so compact shows the two largest
			// non-zero parts: 3605 gives '1h 5s', and 90061 gives '1d 1h'.
			if (values[i] == 0 || (compact && parts >= 2))
			{
				continue;
			}
			if (sb.Length > 0)
			{
				sb.Append(' ');
			}
			sb.Append(values[i]).Append(units[i]);
			parts++;
		}
		// Zero or negative input leaves the builder empty, hence the '0s' fallback.
		return sb.Length > 0 ? sb.ToString() : "0s";
	}

	// "$1,299.99", "1.299,99 €", "¥120" -> the number
	public static float HackyGetFloatFromCurrency(string price)
	{
		if (!price.Valid())
		{
			return 0f;
		}
		StringBuilder sb = new StringBuilder();
		foreach (char c in price)
		{
			if (char.IsDigit(c) || c == '.' || c == ',')
			{
				sb.Append(c);
			}
		}
		// Only digits, '.' and ',' survive; separators at either end are trimmed so that '$12.'
		// cannot read as having a decimal point.
		string digits = sb.ToString().Trim('.', ',');
		int lastSep = digits.LastIndexOfAny(new char[] { '.', ',' });
		// A last separator followed by at most two digits is read as the decimal point, and every
		// other separator as grouping: '1.299,99' becomes '1299.99', while '1,299' (three digits
		// after) becomes '1299'.
		if (lastSep >= 0 && digits.Length - lastSep - 1 <= 2)
		{
			digits = digits.Substring(0, lastSep).Replace(".", "").Replace(",", "") + "." + digits.Substring(lastSep + 1);
		}
		else
		{
			digits = digits.Replace(".", "").Replace(",", "");
		}
		return FParse.Float(digits, 0f);
	}

	/// <summary>
	/// Returns null when the method is null or throws, and also when it returns null or void, so a
	/// null result does not tell success from failure.
	/// </summary>
	public static object SafeInvoke(MethodInfo method, object target, object[] args)
	{
		if (method == null)
		{
			return null;
		}
		try
		{
			return method.Invoke(target, args);
		}
		catch (Exception e)
		{
			// Reflection wraps the called method's exception in another one, so the inner
			// exception's message is logged when there is one.
			Debug.LogWarning("FUtil.SafeInvoke " + method.Name + " failed: " + (e.InnerException ?? e).Message);
			return null;
		}
	}

	public static T[] Concat<T>(T[] a, T[] b)
	{
		// A null array counts as empty, so Concat(null, null) gives a zero-length array rather
		// than null.
		T[] result = new T[(a == null ? 0 : a.Length) + (b == null ? 0 : b.Length)];
		if (a != null)
		{
			Array.Copy(a, 0, result, 0, a.Length);
		}
		if (b != null)
		{
			// b is copied to the tail; result.Length - b.Length equals a's length, or 0 when a is
			// null.
			Array.Copy(b, 0, result, result.Length - b.Length, b.Length);
		}
		return result;
	}

	public static byte[] SHA1Hash(byte[] data)
	{
		using (SHA1 sha = SHA1.Create())
		{
			// A null array is hashed as zero bytes, so it gives the same digest as an empty one;
			// the hasher is disposed after each call.
			return sha.ComputeHash(data ?? new byte[0]);
		}
	}

	public static byte[] SHA1Hash(string str)
	{
		return SHA1Hash(Encoding.UTF8.GetBytes(str ?? string.Empty));
	}

	public static string SHA1HashToString(this byte[] data)
	{
		// data itself is hashed here and the 20-byte digest is written as 40 lowercase hex
		// characters, so passing an existing hash hashes it again.
		byte[] hash = SHA1Hash(data);
		StringBuilder sb = new StringBuilder(hash.Length * 2);
		foreach (byte b in hash)
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}

	// list[start..end] (end -1: the last element) in random order
	public static void Shuffle<T>(List<T> list, int start, int end = -1)
	{
		if (list == null)
		{
			return;
		}
		// A negative or too-large end means the last index; start is used as given.
		if (end < 0 || end >= list.Count)
		{
			end = list.Count - 1;
		}
		// Walks from end down to start + 1, swapping each slot with one drawn by
		// FRandom.Generic.RangeInt(start, i), so only list[start..end] is reordered.
		for (int i = end; i > start; i--)
		{
			int j = FRandom.Generic.RangeInt(start, i);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	public static T GetRandomElement<T>(List<T> list)
	{
		// Null or empty lists give default(T) instead of throwing.
		if (list == null || list.Count == 0)
		{
			return default(T);
		}
		return list[FRandom.Generic.RangeIntExclusive(0, list.Count)];
	}

	// Resources/<path> (a .xml text asset) -> its root element, null when there is none
	public static XmlElement LoadXmlAsset(string path)
	{
		// The path is relative to a Resources folder and has no extension; a missing asset and
		// malformed xml both log a warning and return null, so callers need only a null check.
		TextAsset asset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
		if (asset == null)
		{
			Debug.LogWarning("FUtil.LoadXmlAsset: no asset '" + path + "'");
			return null;
		}
		XmlDocument doc = new XmlDocument();
		try
		{
			doc.LoadXml(asset.text);
		}
		catch (XmlException e)
		{
			Debug.LogWarning("FUtil.LoadXmlAsset: bad xml in '" + path + "': " + e.Message);
			return null;
		}
		return doc.DocumentElement;
	}

	public static XmlElement CreateXmlDoc(string rootName, params object[] attributes)
	{
		// Each call makes a new XmlDocument; the returned root's OwnerDocument is that document,
		// which ConvertDocToString writes out whole.
		XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement(rootName);
		doc.AppendChild(root);
		// attributes is read as name/value pairs; a trailing name without a value is ignored.
		for (int i = 0; i + 1 < attributes.Length; i += 2)
		{
			root.AddAttribute(attributes[i] as string, attributes[i + 1]);
		}
		return root;
	}

	public static GameObject LoadPrefab(string path)
	{
		GameObject prefab = Resources.Load(path) as GameObject;
		if (prefab == null)
		{
			Debug.LogWarning("FUtil.LoadPrefab: no prefab '" + path + "'");
		}
		return prefab;
	}

	public static GameObject ClonePrefab(string path)
	{
		// Returns null after LoadPrefab's warning; otherwise each call instantiates a new copy in
		// the scene.
		GameObject prefab = LoadPrefab(path);
		if (prefab == null)
		{
			return null;
		}
		return UnityEngine.Object.Instantiate(prefab) as GameObject;
	}

	public static Transform FindBone(string name, Transform[] bones)
	{
		if (bones == null)
		{
			return null;
		}
		// Linear search of a flat array; the first exact, case-sensitive name match wins.
		foreach (Transform bone in bones)
		{
			if (bone != null && bone.name == name)
			{
				return bone;
			}
		}
		return null;
	}

	public static Transform FindBoneRecursive(string name, Transform root)
	{
		if (root == null)
		{
			return null;
		}
		// Depth-first: root is tested before its children, and each child's whole subtree is
		// searched before the next sibling, so the first match in that order wins.
		if (root.name == name)
		{
			return root;
		}
		for (int i = 0; i < root.childCount; i++)
		{
			Transform found = FindBoneRecursive(name, root.GetChild(i));
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	// every transform below root whose name holds "Damage" (where damage effects are attached)
	public static void FindDamageBonesRecursive(Transform root, ref List<Transform> bones)
	{
		if (root == null)
		{
			return;
		}
		// A null list is created here; an existing list is appended to without clearing, so a
		// second call on the same root adds the same transforms again.
		if (bones == null)
		{
			bones = new List<Transform>();
		}
		// root itself is never tested, only its descendants; matching ignores case, so
		// 'LeftDamage' and 'damage_fx' both qualify.
		for (int i = 0; i < root.childCount; i++)
		{
			Transform child = root.GetChild(i);
			if (child.name.IndexOf("Damage", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				bones.Add(child);
			}
			FindDamageBonesRecursive(child, ref bones);
		}
	}

	// world bounds of every mesh of obj and its children; empty incoming bounds start from the first mesh
	public static void GetBoundsRecursive(GameObject obj, ref Bounds bounds)
	{
		if (obj == null)
		{
			return;
		}
		// A zero-size incoming box is taken as empty wherever its center is, so the result then
		// starts at the first mesh corner rather than including the old center.
		bool empty = bounds.size == Vector3.zero;
		foreach (KeyValuePair<Mesh, Transform> meshAndTransform in GetMeshesRecursive(obj))
		{
			Bounds local = meshAndTransform.Key.bounds;
			Matrix4x4 toWorld = meshAndTransform.Value.localToWorldMatrix;
			// Each of the eight corners of the mesh's local box is moved to world space: bits 0, 1
			// and 2 of corner pick min or max on x, y and z, so corner 5 (binary 101) is (max.x,
			// min.y, max.z); this keeps rotated meshes enclosed.
			for (int corner = 0; corner < 8; corner++)
			{
				Vector3 point = toWorld.MultiplyPoint3x4(new Vector3(
					(corner & 1) == 0 ? local.min.x : local.max.x,
					(corner & 2) == 0 ? local.min.y : local.max.y,
					(corner & 4) == 0 ? local.min.z : local.max.z));
				if (empty)
				{
					bounds = new Bounds(point, Vector3.zero);
					empty = false;
				}
				else
				{
					bounds.Encapsulate(point);
				}
			}
		}
	}

	private static List<KeyValuePair<Mesh, Transform>> GetMeshesRecursive(GameObject obj)
	{
		List<KeyValuePair<Mesh, Transform>> meshes = new List<KeyValuePair<Mesh, Transform>>();
		// Inactive children are included through the true argument; MeshFilter meshes come first,
		// then skinned ones, each paired with its own transform for the world conversion.
		foreach (MeshFilter filter in obj.GetComponentsInChildren<MeshFilter>(true))
		{
			if (filter.sharedMesh != null)
			{
				meshes.Add(new KeyValuePair<Mesh, Transform>(filter.sharedMesh, filter.transform));
			}
		}
		foreach (SkinnedMeshRenderer skinned in obj.GetComponentsInChildren<SkinnedMeshRenderer>(true))
		{
			if (skinned.sharedMesh != null)
			{
				meshes.Add(new KeyValuePair<Mesh, Transform>(skinned.sharedMesh, skinned.transform));
			}
		}
		return meshes;
	}

	// nearest hit of ray on the triangles of every mesh of obj and its children
	public static bool IntersectMeshRecursive(GameObject obj, Ray ray, ref float dist)
	{
		if (obj == null)
		{
			return false;
		}
		bool hit = false;
		foreach (KeyValuePair<Mesh, Transform> meshAndTransform in GetMeshesRecursive(obj))
		{
			// dist is both limit and result: only hits nearer than its incoming value count, so a
			// caller starts it at the ray's maximum length or float.MaxValue; |= keeps later
			// meshes being tested after a hit.
			hit |= IntersectMesh(meshAndTransform.Key, meshAndTransform.Value, ray, ref dist);
		}
		return hit;
	}

	private static bool IntersectMesh(Mesh mesh, Transform transform, Ray ray, ref float dist)
	{
		Vector3[] vertices = mesh.vertices;
		int[] triangles = mesh.triangles;
		if (vertices == null || triangles == null)
		{
			return false;
		}
		Matrix4x4 toWorld = transform.localToWorldMatrix;
		bool hit = false;
		// Triangles are index triples; the vertices are moved to world space so that triDist is
		// measured in the same space as the ray.
		for (int i = 0; i + 2 < triangles.Length; i += 3)
		{
			float triDist = float.MaxValue;
			Vector3 v0 = toWorld.MultiplyPoint3x4(vertices[triangles[i]]);
			Vector3 v1 = toWorld.MultiplyPoint3x4(vertices[triangles[i + 1]]);
			Vector3 v2 = toWorld.MultiplyPoint3x4(vertices[triangles[i + 2]]);
			// triDist starts at float.MaxValue for each triangle and is overwritten only on a hit,
			// so dist ends at the nearest hit across all triangles.
			if (IntersectRayTriangle(ray, v0, v1, v2, ref triDist) && triDist < dist)
			{
				dist = triDist;
				hit = true;
			}
		}
		return hit;
	}

	// Moller-Trumbore, both faces; dist is set to the distance along the ray on a hit
	public static bool IntersectRayTriangle(Ray ray, Vector3 v0, Vector3 v1, Vector3 v2, ref float dist)
	{
		Vector3 edge1 = v1 - v0;
		Vector3 edge2 = v2 - v0;
		Vector3 p = Vector3.Cross(ray.direction, edge2);
		float det = Vector3.Dot(edge1, p);
		// A near-zero determinant means the ray runs parallel to the triangle's plane; the sign is
		// not checked, so back faces are hit as well.
		if (Mathf.Abs(det) < 1e-8f)
		{
			return false;
		}
		float invDet = 1f / det;
		Vector3 t = ray.origin - v0;
		// u and v are the barycentric weights of the hit along edge1 and edge2; outside 0..1, or
		// with u + v > 1, the point lies off the triangle.
		float u = Vector3.Dot(t, p) * invDet;
		if (u < 0f || u > 1f)
		{
			return false;
		}
		Vector3 q = Vector3.Cross(t, edge1);
		float v = Vector3.Dot(ray.direction, q) * invDet;
		if (v < 0f || u + v > 1f)
		{
			return false;
		}
		// d is the distance along ray.direction, which Unity's Ray keeps normalized, so it is in
		// world units.
		float d = Vector3.Dot(edge2, q) * invDet;
		// Hits behind the ray origin are rejected; dist is left untouched on every false return.
		if (d < 0f)
		{
			return false;
		}
		dist = d;
		return true;
	}

	// distance on the ground (xz) from the edge of a circle to a rectangle, 0 when they overlap
	public static float DistanceCircleToRectangle(Vector3 center, float radius, FRect rect, ref Vector3 closestPoint)
	{
		// Clamping the center into the rectangle gives its nearest point, with y set to 0 and
		// ignored; center (5, 0, 0) with radius 1 and a rectangle spanning x 0..2 and z -1..1
		// gives closest point (2, 0, 0) and distance 3 - 1 = 2, and a center inside gives 0.
		closestPoint = new Vector3(Mathf.Clamp(center.x, rect.Min.x, rect.Max.x), 0f, Mathf.Clamp(center.z, rect.Min.z, rect.Max.z));
		float dx = center.x - closestPoint.x;
		float dz = center.z - closestPoint.z;
		return Mathf.Max(0f, Mathf.Sqrt(dx * dx + dz * dz) - radius);
	}

	// A ballistic arc from start to end that rises to peakY (at least the higher end) at the given ground speed;
	// position(t) = start + velocity * t - (0, gravity * t * t / 2, 0)
	public static void ComputeProjectileTimeVelocityAndGravity(Vector3 start, Vector3 end, float peakY, float groundSpeed,
		ref float time, ref Vector3 velocity, ref float gravity)
	{
		Vector3 ground = new Vector3(end.x - start.x, 0f, end.z - start.z);
		// Flight time is ground distance over ground speed; a speed near zero or a straight
		// vertical shot gets the minimum time Epsilon instead of a division by zero.
		time = groundSpeed > Epsilon ? ground.magnitude / groundSpeed : 0f;
		if (time < Epsilon)
		{
			time = Epsilon;
		}
		// peakY is raised to at least the higher endpoint so both square roots below stay real.
		peakY = Mathf.Max(peakY, Mathf.Max(start.y, end.y));
		// rise and fall are sqrt(2h) for the climb to and the drop from the peak; falling h under
		// gravity g takes sqrt(2h)/sqrt(g), so the total time gives sqrt(g) = (rise + fall) /
		// time.
		float rise = Mathf.Sqrt(2f * (peakY - start.y));
		float fall = Mathf.Sqrt(2f * (peakY - end.y));
		float rootGravity = (rise + fall) / time;
		gravity = rootGravity * rootGravity;
		velocity = ground / time;
		// The upward launch speed is sqrt(2gh) = rise * sqrt(g). Example: both ends at y 0, peak
		// 5, and ground distance 10 at speed 5 give time 2, rise = fall = 3.162, gravity 10 and
		// upward speed 10, which lands back at y 0 after 2 seconds. Gravity is zero only when the
		// peak equals both ends, which gives a straight line.
		velocity.y = gravity > 0f ? rise * rootGravity : (end.y - start.y) / time;
	}

	// text -> value of type t (string, numbers, bool, enums, DateTime); false when it does not parse
	internal static bool TryParseValue(string text, Type t, out object value)
	{
		// value is null on every false return, including a null text.
		value = null;
		if (text == null)
		{
			return false;
		}
		// Strings are returned untrimmed and never fail; every other type is parsed from trimmed
		// text.
		if (t == typeof(string))
		{
			value = text;
			return true;
		}
		text = text.Trim();
		bool ok = false;
		if (t == typeof(int))
		{
			int v;
			ok = FParse.TryInt(text, out v);
			value = v;
		}
		else if (t == typeof(float))
		{
			float v;
			ok = FParse.TryFloat(text, out v);
			value = v;
		}
		else if (t == typeof(bool))
		{
			bool v;
			ok = FParse.TryBool(text, out v);
			value = v;
		}
		else if (t == typeof(double))
		{
			double v;
			ok = FParse.TryDouble(text, out v);
			value = v;
		}
		else if (t == typeof(long))
		{
			long v;
			ok = FParse.TryLong(text, out v);
			value = v;
		}
		else if (t.IsEnum)
		{
			// Enum names match ignoring case; Enum.TryParse also accepts a numeric string such as
			// '3'.
			ok = Enum.TryParse(t, text, true, out value);
		}
		else if (t == typeof(DateTime))
		{
			DateTime v;
			// RoundtripKind keeps the Kind written by ToXmlText's 'o' format, so a UTC time reads
			// back as UTC.
			ok = DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out v);
			value = v;
		}
		else
		{
			// Any other type goes through Convert.ChangeType with the invariant culture, and any
			// exception it throws counts as 'does not parse'.
			try
			{
				value = Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
				ok = true;
			}
			catch (Exception)
			{
				ok = false;
			}
		}
		if (!ok)
		{
			value = null;
		}
		return ok;
	}

	// value -> text that TryParseValue reads back
	internal static string ToXmlText(object value)
	{
		if (value == null)
		{
			// Null gives null; AddAttribute turns that into an empty attribute, and AddChild
			// leaves the text unset.
			return null;
		}
		if (value is bool)
		{
			return (bool)value ? "true" : "false";
		}
		if (value is float)
		{
			// 'R' keeps enough digits for the same value to parse back, in invariant form ('1.5',
			// never '1,5').
			return ((float)value).ToString("R", CultureInfo.InvariantCulture);
		}
		if (value is double)
		{
			return ((double)value).ToString("R", CultureInfo.InvariantCulture);
		}
		if (value is DateTime)
		{
			// 'o' writes the ISO 8601 round-trip form including the Kind, which TryParseValue
			// reads with RoundtripKind.
			return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
		}
		// Integers, longs and enums land here; an enum writes its name, which the case-insensitive
		// enum parse reads back.
		if (value is IFormattable)
		{
			return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
		}
		return value.ToString();
	}
}
