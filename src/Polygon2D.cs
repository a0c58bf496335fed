/*
 * Holds an ordered, closed list of 2D vertices that is edited by index and drawn as a loop joining
 * the last vertex back to the first. Serialize writes the vertex count followed by space-separated
 * X Y pairs in invariant culture. Parse reads that text back into a new polygon, which DeSerialize
 * returns. The static helpers take plain vertex lists or arrays, so they work without a Polygon2D.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using AdvanceMath;

namespace TE
{
	public class Polygon2D : ITrueEngineSerializableDataType, ICloneable
	{
		public List<Vector2D> vertices;

		public Polygon2D()
		{
			vertices = new List<Vector2D>();
		}

		public void AddVertice(Vector2D vertice)
		{
			vertices.Add(vertice);
		}

		public void AddVertice(Vector2D vertice, int indexOnPolygon)
		{
			// An index equal to the count appends. Otherwise the new vertex sits before the one
			// previously at that index.
			vertices.Insert(indexOnPolygon, vertice);
		}

		public void RemoveVertice(int indexOnPolygon)
		{
			vertices.RemoveAt(indexOnPolygon);
		}

		public void SetVertice(int indexOnPolygon, Vector2D newPos)
		{
			vertices[indexOnPolygon] = newPos;
		}

		public Vector2D GetVertice(int indexOnPolygon)
		{
			return vertices[indexOnPolygon];
		}

		public void DebugRender(float z, ColorF lineColor, ColorF cornerColor)
		{
			int vCount = vertices.Count;
			Vector3D a, b;
			for (int i = 0; i < vCount; i++)
			{
				a = new Vector3D(vertices[i].X, vertices[i].Y, z);

				int nextIndex = i + 1;

				// Wraps the last vertex to index 0 so the closing edge is drawn.
				if (nextIndex > vCount - 1)
					nextIndex = 0;

				b = new Vector3D(vertices[nextIndex].X, vertices[nextIndex].Y, z);
				GraphicsManager.Core.DrawLine3D(a, b, 3, lineColor);
				GraphicsManager.Core.DrawCircle(a, 9, cornerColor);
			}
		}

		public Vector2D[] ToArray()
		{
			return vertices.ToArray();
		}


		public string Serialize()
		{
			int vCount = vertices.Count;
			// Example: vertices (1,2) and (3.5,-4) give "2 1 2 3.5 -4", and an empty polygon gives
			// "0".
			StringBuilder builder = new StringBuilder(vCount * 2 * 2 + 1);
			builder.Append(vCount);
			for (int i = 0; i < vCount; i++)
			{
				builder.Append(' ');

				builder.Append(vertices[i].X.ToString(CultureInfo.InvariantCulture));
				builder.Append(' ');
				builder.Append(vertices[i].Y.ToString(CultureInfo.InvariantCulture));
			}
			return builder.ToString();
		}

		public object DeSerialize(string s)
		{
			return Parse(s);
		}
		public static Polygon2D Parse(string s)
		{
			Polygon2D pol = new Polygon2D();

			// Null or empty text yields an empty polygon rather than an exception.
			if (s == "" || s == null)
				return pol;

			string[] strParts = s.Split(' ');

			int vCount = int.Parse(strParts[0], CultureInfo.InvariantCulture);
			// Part i is X and part i + 1 is Y. With vCount 2 the loop reads parts 1-2 and 3-4 and
			// stops once i reaches 5. Parts beyond the count are ignored.
			for (int i = 1; i < (vCount * 2); i += 2)
			{
				float x = float.Parse(strParts[i], CultureInfo.InvariantCulture);
				float y = float.Parse(strParts[i + 1], CultureInfo.InvariantCulture);

				pol.vertices.Add(new Vector2D(x, y));
			}

			return pol;
		}

		public static int FindClosestLineIndex(List<Vector2D> vertices, Vector2D pos, out float distance)
		{
			float distanceToClosestLine = float.MaxValue;
			int closestLine = -1;

			int vCount = vertices.Count;
			for (int i = 0; i < vCount; i++)
			{
				// Edge i runs from the previous vertex to vertex i, and edge 0 closes from the
				// last vertex, so inserting a vertex at the returned index splits that edge.
				// Strict < keeps the earliest edge on ties. An empty list returns -1 with distance
				// float.MaxValue.
				int lowerIndex = i - 1;
				if (lowerIndex < 0)
				{
					lowerIndex = vCount - 1;
				}
				Vector2D startVertice = vertices[lowerIndex];
				Vector2D endVertice = vertices[i];

				float distanceToLine = Collision.DistanceToLine(pos, startVertice, endVertice);

				if (distanceToLine < distanceToClosestLine)
				{
					distanceToClosestLine = distanceToLine;
					closestLine = i;
				}
			}
			distance = distanceToClosestLine;
			return closestLine;
		}

		public static int FindClosestLineIndex(Vector2D[] vertices, Vector2D pos, out float distance)
		{
			float distanceToClosestLine = float.MaxValue;
			int closestLine = -1;

			int vCount = vertices.Length;
			for (int i = 0; i < vCount; i++)
			{
				int lowerIndex = i - 1;
				if (lowerIndex < 0)
				{
					lowerIndex = vCount - 1;
				}
				Vector2D startVertice = vertices[lowerIndex];
				Vector2D endVertice = vertices[i];

				float distanceToLine = Collision.DistanceToLine(pos, startVertice, endVertice);

				if (distanceToLine < distanceToClosestLine)
				{
					distanceToClosestLine = distanceToLine;
					closestLine = i;
				}
			}
			distance = distanceToClosestLine;
			return closestLine;
		}

		public static void DebugRender(Vector2D[] vertices, float z, ColorF lineColor, ColorF cornerColor)
		{
			// A null array draws nothing.
			if (vertices == null)
				return;

			GraphicsManager.Core.DrawLineLoop(vertices, new Vector3D(0, 0, z), 1.5f, lineColor);

			int vCount = vertices.Length;
			for (int i = 0; i < vCount; i++)
			{
				Vector3D worldPos = vertices[i].ToVector3D(z);
				GraphicsManager.Core.DrawCircle(worldPos, 9, cornerColor);
			}
		}

		public void FlipAroundX()
		{
			int vCount = vertices.Count;
			for (int i = 0; i < vCount; i++)
			{
				Vector2D vert = vertices[i];

				// Negates X, mirroring across the vertical axis through the origin. Order is kept,
				// so the winding direction reverses.
				vertices[i] = new Vector2D(-vert.X, vert.Y);
			}
		}

		public object Clone()
		{
			// Builds a new vertex list, so adding or removing vertices on the clone leaves the
			// original list unchanged.
			Polygon2D clone = new Polygon2D();

			int vCount = vertices.Count;
			for (int i = 0; i < vCount; i++)
			{
				clone.AddVertice(vertices[i]);
			}

			return clone;
		}
	}
}
