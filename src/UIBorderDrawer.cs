/*
 * Builds the vertex, colour, UV, UV2 and index data for a rectangular UI border: a frame inset
 * from an outer rect, with an optional filled centre, drawn either in a flat colour (Solid) or
 * textured from a material's main texture or an atlas sprite (Material, NineSlice). BuildMesh
 * clears the static lists and derives a grid of x and y lines from the outer rect and insets.
 * Unclipped elements get a fixed vertex grid paired with one of the static index tables. Partially
 * clipped elements have each band cut by UIClipper, with the pieces appended and their indices
 * rebased. Results go out by pointing DataOUT at these static lists, so every instance shares one
 * set of buffers and each call overwrites the data the previous call returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class UIBorderDrawer
{
	/// <summary>
	/// These per-vertex lists are static and shared by every instance. BuildMesh clears and refills
	/// them, then hands out the same list objects through DataOUT, so a caller must finish with the
	/// data before the next BuildMesh call. The capacities are only initial sizes.
	/// </summary>
	private static List<Vector3> meshVertices = new List<Vector3>(4 * 9);
	private static List<Color> meshColours = new List<Color>(4 * 9);
	private static List<Vector2> meshUVs = new List<Vector2>(4 * 9);
	private static List<Vector2> meshUV2s = new List<Vector2>(4 * 9);

	/// <summary>
	/// Filled only on the Partial clipping path, where the triangles come from UIClipper; the
	/// unclipped paths hand out one of the fixed tables below instead.
	/// </summary>
	private static List<int> meshTriangles = new List<int>(6 * 12);
	/// <summary>
	/// Indices into the 12-vertex solid grid. Each group of six is one quad a,b,c,d written as
	/// triangles (a,b,c) and (d,c,b): the full-width top band 0,1,2,3, the bottom band 4,5,6,7, and
	/// the left and right side pieces that reach the inner corners 8..11.
	/// </summary>
	private static List<int> meshSolidTriangles = new List<int>(new int[]
	{
		0, 01, 02, 03, 02, 01,
		04, 05, 06, 07, 06, 05,
		02, 08, 04, 09, 04, 08,
		10, 03, 11, 05, 11, 03
	});
	/// <summary>
	/// The same four quads plus the centre quad 8,10,9,11, which covers the inner rectangle when
	/// fill is set.
	/// </summary>
	private static List<int> meshSolidFilledTriangles = new List<int>(new int[]
	{
		0, 01, 02, 03, 02, 01,
		04, 05, 06, 07, 06, 05,
		02, 08, 04, 09, 04, 08,
		10, 03, 11, 05, 11, 03,
		08, 10, 09, 10, 11, 09
	});

	private static List<int> meshSolidTrianglesMirrored = new List<int>(new int[]
	{
		00, 12, 02, 13, 02, 12,
		12, 01, 13, 03, 13, 01,
		02, 08, 14, 15, 14, 08,
		10, 03, 16, 17, 16, 03,
		14, 15, 04, 09, 04, 15,
		16, 17, 11, 05, 11, 17,
		04, 18, 06, 19, 06, 18,
		18, 05, 19, 07, 19, 05
	});
	private static List<int> meshSolidFilledTrianglesMirrored = new List<int>(new int[]
	{
		00, 12, 02, 13, 02, 12,
		12, 01, 13, 03, 13, 01,
		02, 08, 14, 15, 14, 08,
		10, 03, 16, 17, 16, 03,
		14, 15, 04, 09, 04, 15,
		16, 17, 11, 05, 11, 17,
		04, 18, 06, 19, 06, 18,
		18, 05, 19, 07, 19, 05,
		08, 10, 09, 10, 11, 09
	});

	/// <summary>
	/// Indices into the 16-vertex grid used by Material and NineSlice: eight cells of a nine-slice
	/// with the centre left out. The top row uses the extra vertices 12 and 13 at (x4,y0) and
	/// (x3,y0), the two sides reuse the solid side quads, and the bottom row uses 14 and 15 at
	/// (x4,y1) and (x3,y1).
	/// </summary>
	private static List<int> meshMaterialTriangles = new List<int>(new int[]
	{
		00, 12, 02, 08, 02, 12,
		12, 13, 08, 10, 08, 13,
		13, 01, 10, 03, 10, 01,
		02, 08, 04, 09, 04, 08,
		10, 03, 11, 05, 11, 03,
		04, 09, 06, 14, 06, 09,
		09, 11, 14, 15, 14, 11,
		11, 05, 15, 07, 15, 05
	});
	/// <summary>
	/// Adds the centre cell 8,10,9,11 as a ninth quad.
	/// </summary>
	private static List<int> meshMaterialFilledTriangles = new List<int>(new int[]
	{
		00, 12, 02, 08, 02, 12,
		12, 13, 08, 10, 08, 13,
		13, 01, 10, 03, 10, 01,
		02, 08, 04, 09, 04, 08,
		10, 03, 11, 05, 11, 03,
		04, 09, 06, 14, 06, 09,
		09, 11, 14, 15, 14, 11,
		11, 05, 15, 07, 15, 05,
		08, 10, 09, 11, 09, 10
	});

	/// <summary>
	/// Twelve quads over the 24-vertex mirrored grid. The top and bottom middle cells are split at
	/// the vertical midline vertices 16..19 (x = x2), and the side cells at the horizontal midline
	/// vertices 20..23 (y = y2), so the midline UV (u5 or v5) can turn the texture back on itself.
	/// </summary>
	private static List<int> meshMaterialTrianglesMirrored = new List<int>(new int[]
	{
		00, 12, 02, 08, 02, 12,
		12, 16, 08, 17, 08, 16,
		16, 13, 17, 10, 17, 13,
		13, 01, 10, 03, 10, 01,
		02, 08, 20, 21, 20, 08,
		10, 03, 22, 23, 22, 03,
		20, 21, 04, 09, 04, 21,
		22, 23, 11, 05, 11, 23,
		04, 09, 06, 14, 06, 09,
		09, 18, 14, 19, 14, 18,
		18, 11, 19, 15, 19, 11,
		11, 05, 15, 07, 15, 05
	});
	/// <summary>
	/// The mirrored table plus the centre cell, which is not split.
	/// </summary>
	private static List<int> meshMaterialFilledTrianglesMirrored = new List<int>(new int[]
	{
		00, 12, 02, 08, 02, 12,
		12, 16, 08, 17, 08, 16,
		16, 13, 17, 10, 17, 13,
		13, 01, 10, 03, 10, 01,
		02, 08, 20, 21, 20, 08,
		10, 03, 22, 23, 22, 03,
		20, 21, 04, 09, 04, 21,
		22, 23, 11, 05, 11, 23,
		04, 09, 06, 14, 06, 09,
		09, 18, 14, 19, 14, 18,
		18, 11, 19, 15, 19, 11,
		11, 05, 15, 07, 15, 05,
		08, 10, 09, 11, 09, 10
	});

	// Used internally for Partial clipping status.
	private static Vector2[] inputVertices = new Vector2[4];

	/// <summary>
	/// Everything BuildMesh reads for one border.
	/// </summary>
	public sealed class DataIN
	{
		public UIBorder.BorderType type;
		/// <summary>
		/// Outer bounds of the border. border.top is added to outer.y and border.bottom is
		/// subtracted from its far edge.
		/// </summary>
		public Rect outer;
		/// <summary>
		/// Inset of each inner edge from the outer edge; the geometry always uses these. The
		/// Material path also divides them by the texture size to get UVs, while NineSlice takes
		/// its UV insets from the sprite.
		/// </summary>
		public RectOffset border;
		/// <summary>
		/// When set, the inner rectangle gets its own quad or clipped piece.
		/// </summary>
		public bool fill;
		public Color colour;
		public UIAtlas atlas;
		/// <summary>
		/// Looked up in atlas on the NineSlice path only.
		/// </summary>
		public string atlasSprite;
		public Material material;
		/// <summary>
		/// Honoured only on the unclipped Material/NineSlice path; the other paths leave meshUV2s
		/// empty.
		/// </summary>
		public bool generateUV2;
	}

	/// <summary>
	/// Receives references to the drawer's static lists, not copies.
	/// </summary>
	public sealed class DataOUT
	{
		public List<Vector3> meshVertices;
		public List<Color> meshColours;
		public List<Vector2> meshUVs;
		public List<Vector2> meshUV2s;

		// either use a standard one or populate the local copy instead
		public List<int> meshTriangles;
	}

	public UIBorderDrawer()
	{
	}

	public void OnDestroy()
	{
	}

	/// <summary>
	/// dataOUT must be non-null, since its fields are written on every path, including Total
	/// clipping and early exits. element is used only to convert the clip polygon.
	/// </summary>
	public void BuildMesh(UIElement element, UIClipper.ClipStatus clipStatus, DataIN dataIN, ref DataOUT dataOUT)
	{
		// Clearing first drops the previous call's data, which the earlier DataOUT still
		// references. The early breaks below rely on this to return empty lists.
		meshVertices.Clear();
		meshColours.Clear();
		meshUVs.Clear();
		meshUV2s.Clear();

		meshTriangles.Clear();

		// A Total status skips all geometry, so DataOUT receives empty lists, including an empty
		// triangle list.
		if (clipStatus != UIClipper.ClipStatus.Total)
		{
			// x0/x1 and y0/y1 are the outer edges, and x4/x3 and y4/y3 are the inner edges after
			// the insets.
			float x0 = dataIN.outer.x;
			float x1 = dataIN.outer.x + dataIN.outer.width;
			float y0 = dataIN.outer.y;
			float y1 = dataIN.outer.y + dataIN.outer.height;
			float x4 = x0 + dataIN.border.left;
			float x3 = x1 - dataIN.border.right;
			float y4 = y0 + dataIN.border.top;
			float y3 = y1 - dataIN.border.bottom;

			// Midlines of the inner rectangle. For example, x=0, width 100 and insets left 10,
			// right 20 give x4=10, x3=80 and x2=10+0.5*70=45.
			float x2 = x4 + 0.5f * (dataIN.outer.width - dataIN.border.left - dataIN.border.right);
			float y2 = y4 + 0.5f * (dataIN.outer.height - dataIN.border.top - dataIN.border.bottom);

			// On every path except Partial, each y value is negated. The Partial path passes the
			// values to UIClipper as given.
			if (clipStatus != UIClipper.ClipStatus.Partial)
			{
				y0 = -y0;
				y1 = -y1;
				y4 = -y4;
				y3 = -y3;
				y2 = -y2;
			}

			switch (dataIN.type)
			{
				case UIBorder.BorderType.Solid:
				{
					// Each band is clipped as its own quad against the clip polygon, and the
					// surviving pieces are concatenated.
					if (clipStatus == UIClipper.ClipStatus.Partial)
					{
						// Converted once per call and reused for every band.
						Vector2[] clippingVertices = UIClipper.ConvertClipPolygonToClipSpace(element, UIClipper.GetClipPolygon());

						Vector3[] clippedVertices;
						Vector2[] clippedUVs;
						int[] clippedTriangles;

						// A band is skipped when its inset is zero. The top and bottom bands span
						// the full width and own the corners, so the side bands run only from y4
						// to y3 and nothing overlaps.
						if (y0 != y4)
						{
							inputVertices[0].Set(x0, y0);
							inputVertices[1].Set(x1, y0);
							inputVertices[2].Set(x1, y4);
							inputVertices[3].Set(x0, y4);

							// No UVs are passed because solid borders use none; clippedUVs is
							// ignored.
							UIClipper.ClipVertices(inputVertices, null, clippingVertices, out clippedVertices, out clippedUVs, out clippedTriangles);

							// A null result means the band lies wholly outside the clip polygon,
							// so nothing is appended.
							if (clippedVertices != null)
							{
								// ClipVertices numbers each piece's indices from 0, so they are
								// shifted by the current vertex count, read before AddRange
								// appends. If the first band added 4 vertices, the next band's
								// index 0 becomes 4.
								for (int i = 0; i < clippedTriangles.Length; ++i)
									meshTriangles.Add(clippedTriangles[i] + meshVertices.Count);

								meshVertices.AddRange(clippedVertices);
							}
						}

						if (y1 != y3)
						{
							inputVertices[0].Set(x0, y3);
							inputVertices[1].Set(x1, y3);
							inputVertices[2].Set(x1, y1);
							inputVertices[3].Set(x0, y1);

							UIClipper.ClipVertices(inputVertices, null, clippingVertices, out clippedVertices, out clippedUVs, out clippedTriangles);

							if (clippedVertices != null)
							{
								for (int i = 0; i < clippedTriangles.Length; ++i)
									meshTriangles.Add(clippedTriangles[i] + meshVertices.Count);

								meshVertices.AddRange(clippedVertices);
							}
						}

						if (x0 != x4)
						{
							inputVertices[0].Set(x0, y4);
							inputVertices[1].Set(x4, y4);
							inputVertices[2].Set(x4, y3);
							inputVertices[3].Set(x0, y3);

							UIClipper.ClipVertices(inputVertices, null, clippingVertices, out clippedVertices, out clippedUVs, out clippedTriangles);

							if (clippedVertices != null)
							{
								for (int i = 0; i < clippedTriangles.Length; ++i)
									meshTriangles.Add(clippedTriangles[i] + meshVertices.Count);

								meshVertices.AddRange(clippedVertices);
							}
						}

						if (x1 != x3)
						{
							inputVertices[0].Set(x3, y4);
							inputVertices[1].Set(x1, y4);
							inputVertices[2].Set(x1, y3);
							inputVertices[3].Set(x3, y3);

							UIClipper.ClipVertices(inputVertices, null, clippingVertices, out clippedVertices, out clippedUVs, out clippedTriangles);

							if (clippedVertices != null)
							{
								for (int i = 0; i < clippedTriangles.Length; ++i)
									meshTriangles.Add(clippedTriangles[i] + meshVertices.Count);

								meshVertices.AddRange(clippedVertices);
							}
						}

						if (dataIN.fill)
						{
							inputVertices[0].Set(x4, y4);
							inputVertices[1].Set(x3, y4);
							inputVertices[2].Set(x3, y3);
							inputVertices[3].Set(x4, y3);

							UIClipper.ClipVertices(inputVertices, null, clippingVertices, out clippedVertices, out clippedUVs, out clippedTriangles);

							if (clippedVertices != null)
							{
								for (int i = 0; i < clippedTriangles.Length; ++i)
									meshTriangles.Add(clippedTriangles[i] + meshVertices.Count);

								meshVertices.AddRange(clippedVertices);
							}
						}

						// Pads a colour and a zero UV for every vertex appended above. The lists
						// were cleared, so this starts at 0 and keeps all lists the same length.
						for (int i = meshColours.Count; i < meshVertices.Count; ++i)
						{
							meshColours.Add(dataIN.colour);
							meshUVs.Add(Vector2.zero);
						}
					}
					else
					{
						// The vertex order is what meshSolidTriangles and meshSolidFilledTriangles
						// index into: outer-edge pairs 0..7 from top to bottom, then the inner
						// corners 8..11. Reordering breaks those tables.
						meshVertices.Add(new Vector3(x0, y0, 0f));
						meshVertices.Add(new Vector3(x1, y0, 0f));
						meshVertices.Add(new Vector3(x0, y4, 0f));
						meshVertices.Add(new Vector3(x1, y4, 0f));
						meshVertices.Add(new Vector3(x0, y3, 0f));
						meshVertices.Add(new Vector3(x1, y3, 0f));
						meshVertices.Add(new Vector3(x0, y1, 0f));
						meshVertices.Add(new Vector3(x1, y1, 0f));
						meshVertices.Add(new Vector3(x4, y4, 0f));
						meshVertices.Add(new Vector3(x4, y3, 0f));
						meshVertices.Add(new Vector3(x3, y4, 0f));
						meshVertices.Add(new Vector3(x3, y3, 0f));

						for (int i = 0; i < 12; ++i)
						{
							meshColours.Add(dataIN.colour);
							meshUVs.Add(Vector2.zero);
						}

						// Hands out a shared table and leaves meshTriangles empty, so the final
						// check keeps this choice.
						if (dataIN.fill)
							dataOUT.meshTriangles = meshSolidFilledTriangles;
						else
							dataOUT.meshTriangles = meshSolidTriangles;
					}
					break;
				}

				case UIBorder.BorderType.Material:
				case UIBorder.BorderType.NineSlice:
				{
					// u0, u3, u6 and u9 (and the v values) are the texture coordinates on the
					// outer, inner, inner and outer grid lines; u5 and v5 are used on the
					// midlines.
					float u0, u3, u6, u9;
					float v0, v3, v6, v9;
					float u5, v5;

					bool mirrorHorizontally = false;
					bool mirrorVertically = false;

					// For Material these defaults put the UV2 gap lines on the outer edges (0 and
					// 1); NineSlice replaces the gaps below.
					float step_u = 0f;
					float gap0_u = 0f;
					float gap1_u = 1f;
					float step_x = 1f;

					float step_v = 0f;
					float gap0_v = 0f;
					float gap1_v = 1f;
					float step_y = 1f;

					if (dataIN.type == UIBorder.BorderType.Material)
					{
						// A missing material or texture breaks out of the switch, and BuildMesh
						// returns empty lists.
						if (dataIN.material == null)
							break;

						Texture texture = dataIN.material.mainTexture;
						if (texture == null)
							break;

						// Insets become texture fractions. With a 64-texel-wide texture and left
						// and right insets of 8, u3 = 0.125 and u6 = 0.875.
						float invTextureSizeX = 1.0f / texture.width;
						float invTextureSizeY = 1.0f / texture.height;

						u0 = 0f;
						u3 = dataIN.border.left * invTextureSizeX;
						u6 = 1f - dataIN.border.right * invTextureSizeX;
						u9 = 1f;
						// Material never mirrors, so the midline vertices that use u5 and v5 are
						// never emitted.
						u5 = 0f;

						v0 = 0f;
						v3 = dataIN.border.top * invTextureSizeY;
						v6 = 1f - dataIN.border.bottom * invTextureSizeY;
						v9 = 1f;
						v5 = 0f;
					}
					else
					{
						if (dataIN.atlas == null)
							break;

						// sprite supplies the mirror flags and the border fractions; spriteUVs is
						// the sprite's rectangle in the atlas texture. Only spriteUVs is checked
						// before use.
						UIAtlas.SpriteInfo sprite = dataIN.atlas.GetNamedSpriteInfo(dataIN.atlasSprite);
						UIAtlas.SpriteUVs spriteUVs = dataIN.atlas.GetNamedSpriteUVs(dataIN.atlasSprite);
						if (spriteUVs == null)
							break;

						mirrorHorizontally = sprite.mirrorHorizontally;
						mirrorVertically = sprite.mirrorVertically;

						float spriteWidth = spriteUVs.width;
						float spriteHeight = spriteUVs.height;

						// u6 = u3 and u9 = u0, with u5 at the sprite's right edge. Across the
						// border, u runs forward to the midline and then back again, so the right
						// half repeats the left half's texels in reverse.
						if (mirrorHorizontally)
						{
							u0 = spriteUVs.left;
							u3 = spriteUVs.left + 2.0f * sprite.borderLeft * spriteWidth;
							u6 = u3;
							u9 = u0;

							u5 = spriteUVs.right;
						}
						else
						{
							u0 = spriteUVs.left;
							u3 = spriteUVs.left + sprite.borderLeft * spriteWidth;
							u6 = spriteUVs.right - sprite.borderRight * spriteWidth;
							u9 = spriteUVs.right;

							// Midpoint of u3 and u6. With borderLeft 0.2 and borderRight 0.1, u3 =
							// left+0.2w, u6 = left+0.9w and u5 = left+0.5w*1.1 = left+0.55w.
							u5 = spriteUVs.left + 0.5f * spriteWidth * (1.0f + sprite.borderLeft - sprite.borderRight);
						}

						// v6 = v3 and v9 = v0, with v5 at the sprite's bottom edge, so the lower
						// half repeats the upper half in reverse.
						if (mirrorVertically)
						{
							v0 = spriteUVs.top;
							v3 = spriteUVs.top + sprite.borderTop * spriteHeight;
							v6 = v3;
							v9 = v0;

							v5 = spriteUVs.bottom;
						}
						else
						{
							v0 = spriteUVs.top;
							v3 = spriteUVs.top + sprite.borderTop * spriteHeight;
							v6 = spriteUVs.bottom - sprite.borderBottom * spriteHeight;
							v9 = spriteUVs.bottom;

							v5 = spriteUVs.top + 0.5f * spriteHeight * (1.0f + sprite.borderTop - sprite.borderBottom);
						}

						step_u = 0f;
						// Inset fractions of the outer size. Width 100 with insets 10 and 20 gives
						// gap0_u = 0.1 and gap1_u = 0.8. The y negation cancels in the v ratios. A
						// zero outer width or height makes these 0/0, which is NaN.
						gap0_u = (x4 - x0) / (x1 - x0);
						gap1_u = 1f - (x1 - x3) / (x1 - x0);
						step_x = 1f;

						step_v = 0f;
						gap0_v = (y4 - y0) / (y1 - y0);
						gap1_v = 1f - (y1 - y3) / (y1 - y0);
						step_y = 1f;
					}

					// The nine cells are clipped with their own UVs; no UV2 is produced on this
					// path.
					if (clipStatus == UIClipper.ClipStatus.Partial)
					{
						Vector2[] clippingVertices = UIClipper.ConvertClipPolygonToClipSpace(element, UIClipper.GetClipPolygon());

						// Arrays local to this call; the Solid branch uses the static
						// inputVertices buffer instead.
						Vector2[] orgVertices = new Vector2[4];
						Vector2[] orgUVs = new Vector2[4];

						Vector3[] clippedVertices;
						Vector2[] clippedUVs;
						int[] clippedTriangles;

						int i;

						// A corner cell needs both of its insets non-zero; an edge cell is tested
						// against its one inset only.
						if (x0 != x4 && y0 != y4)
						{
							orgVertices[0].Set(x0, y0);
							orgVertices[1].Set(x4, y0);
							orgVertices[2].Set(x4, y4);
							orgVertices[3].Set(x0, y4);

							orgUVs[0].Set(u0, v0);
							orgUVs[1].Set(u3, v0);
							orgUVs[2].Set(u3, v3);
							orgUVs[3].Set(u0, v3);

							UIClipper.ClipVertices(orgVertices, orgUVs, clippingVertices, out clippedVertices, out clippedUVs, out clippedTriangles);

							if (clippedVertices != null)
							{
								// Read before AddRange so the piece's indices point past the
								// vertices already present.
								int triangleOffset = meshVertices.Count;
								for (i = 0; i < clippedTriangles.Length; ++i)
									meshTriangles.Add(clippedTriangles[i] + triangleOffset);

								meshVertices.AddRange(clippedVertices);
								// The UVs are appended in step with the vertices, so the two lists
								// stay aligned index for index.
								meshUVs.AddRange(clippedUVs);
							}
						}

						if (y0 != y4)
						{
							orgVertices[0].Set(x4, y0);
							orgVertices[1].Set(x3, y0);
							orgVertices[2].Set(x3, y4);
							orgVertices[3].Set(x4, y4);

							orgUVs[0].Set(u3, v0);
							orgUVs[1].Set(u6, v0);
							orgUVs[2].Set(u6, v3);
							orgUVs[3].Set(u3, v3);

							UIClipper.ClipVertices(orgVertices, orgUVs, clippingVertices, out clippedVertices, out clippedUVs, out clippedTriangles);

							if (clippedVertices != null)
							{
								int triangleOffset = meshVertices.Count;
								for (i = 0; i < clippedTriangles.Length; ++i)
									meshTriangles.Add(clippedTriangles[i] + triangleOffset);

								meshVertices.AddRange(clippedVertices);
								meshUVs.AddRange(clippedUVs);
							}
						}

						if (y0 != y4 && x1 != x3)
						{
							orgVertices[0].Set(x3, y0);
							orgVertices[1].Set(x1, y0);
							orgVertices[2].Set(x1, y4);
							orgVertices[3].Set(x3, y4);

							orgUVs[0].Set(u6, v0);
							orgUVs[1].Set(u9, v0);
							orgUVs[2].Set(u9, v3);
							orgUVs[3].Set(u6, v3);

							UIClipper.ClipVertices(orgVertices, orgUVs, clippingVertices, out clippedVertices, out clippedUVs, out clippedTriangles);

							if (clippedVertices != null)
							{
								int triangleOffset = meshVertices.Count;
								for (i = 0; i < clippedTriangles.Length; ++i)
									meshTriangles.Add(clippedTriangles[i] + triangleOffset);

								meshVertices.AddRange(clippedVertices);
								meshUVs.AddRange(clippedUVs);
							}
						}

						if (x1 != x3)
						{
							orgVertices[0].Set(x3, y4);
							orgVertices[1].Set(x1, y4);
							orgVertices[2].Set(x1, y3);
							orgVertices[3].Set(x3, y3);

							orgUVs[0].Set(u6, v3);
							orgUVs[1].Set(u9, v3);
							orgUVs[2].Set(u9, v6);
							orgUVs[3].Set(u6, v6);

							UIClipper.ClipVertices(orgVertices, orgUVs, clippingVertices, out clippedVertices, out clippedUVs, out clippedTriangles);

							if (clippedVertices != null)
							{
								int triangleOffset = meshVertices.Count;
								for (i = 0; i < clippedTriangles.Length; ++i)
									meshTriangles.Add(clippedTriangles[i] + triangleOffset);

								meshVertices.AddRange(clippedVertices);
								meshUVs.AddRange(clippedUVs);
							}
						}

						if (x0 != x4)
						{
							orgVertices[0].Set(x0, y4);
							orgVertices[1].Set(x4, y4);
							orgVertices[2].Set(x4, y3);
							orgVertices[3].Set(x0, y3);

							orgUVs[0].Set(u0, v3);
							orgUVs[1].Set(u3, v3);
							orgUVs[2].Set(u3, v6);
							orgUVs[3].Set(u0, v6);

							UIClipper.ClipVertices(orgVertices, orgUVs, clippingVertices, out clippedVertices, out clippedUVs, out clippedTriangles);

							if (clippedVertices != null)
							{
								int triangleOffset = meshVertices.Count;
								for (i = 0; i < clippedTriangles.Length; ++i)
									meshTriangles.Add(clippedTriangles[i] + triangleOffset);

								meshVertices.AddRange(clippedVertices);
								meshUVs.AddRange(clippedUVs);
							}
						}

						if (y1 != y3 && x0 != x4)
						{
							orgVertices[0].Set(x0, y3);
							orgVertices[1].Set(x4, y3);
							orgVertices[2].Set(x4, y1);
							orgVertices[3].Set(x0, y1);

							orgUVs[0].Set(u0, v6);
							orgUVs[1].Set(u3, v6);
							orgUVs[2].Set(u3, v9);
							orgUVs[3].Set(u0, v9);

							UIClipper.ClipVertices(orgVertices, orgUVs, clippingVertices, out clippedVertices, out clippedUVs, out clippedTriangles);

							if (clippedVertices != null)
							{
								int triangleOffset = meshVertices.Count;
								for (i = 0; i < clippedTriangles.Length; ++i)
									meshTriangles.Add(clippedTriangles[i] + triangleOffset);

								meshVertices.AddRange(clippedVertices);
								meshUVs.AddRange(clippedUVs);
							}
						}

						if (y1 != y3)
						{
							orgVertices[0].Set(x4, y3);
							orgVertices[1].Set(x3, y3);
							orgVertices[2].Set(x3, y1);
							orgVertices[3].Set(x4, y1);

							orgUVs[0].Set(u3, v6);
							orgUVs[1].Set(u6, v6);
							orgUVs[2].Set(u6, v9);
							orgUVs[3].Set(u3, v9);

							UIClipper.ClipVertices(orgVertices, orgUVs, clippingVertices, out clippedVertices, out clippedUVs, out clippedTriangles);

							if (clippedVertices != null)
							{
								int triangleOffset = meshVertices.Count;
								for (i = 0; i < clippedTriangles.Length; ++i)
									meshTriangles.Add(clippedTriangles[i] + triangleOffset);

								meshVertices.AddRange(clippedVertices);
								meshUVs.AddRange(clippedUVs);
							}
						}

						if (y1 != y3 && x1 != x3)
						{
							orgVertices[0].Set(x3, y3);
							orgVertices[1].Set(x1, y3);
							orgVertices[2].Set(x1, y1);
							orgVertices[3].Set(x3, y1);

							orgUVs[0].Set(u6, v6);
							orgUVs[1].Set(u9, v6);
							orgUVs[2].Set(u9, v9);
							orgUVs[3].Set(u6, v9);

							UIClipper.ClipVertices(orgVertices, orgUVs, clippingVertices, out clippedVertices, out clippedUVs, out clippedTriangles);

							if (clippedVertices != null)
							{
								int triangleOffset = meshVertices.Count;
								for (i = 0; i < clippedTriangles.Length; ++i)
									meshTriangles.Add(clippedTriangles[i] + triangleOffset);

								meshVertices.AddRange(clippedVertices);
								meshUVs.AddRange(clippedUVs);
							}
						}

						if (dataIN.fill)
						{
							orgVertices[0].Set(x4, y4);
							orgVertices[1].Set(x3, y4);
							orgVertices[2].Set(x3, y3);
							orgVertices[3].Set(x4, y3);

							orgUVs[0].Set(u3, v3);
							orgUVs[1].Set(u6, v3);
							orgUVs[2].Set(u6, v6);
							orgUVs[3].Set(u3, v6);

							UIClipper.ClipVertices(orgVertices, orgUVs, clippingVertices, out clippedVertices, out clippedUVs, out clippedTriangles);

							if (clippedVertices != null)
							{
								int triangleOffset = meshVertices.Count;
								for (i = 0; i < clippedTriangles.Length; ++i)
									meshTriangles.Add(clippedTriangles[i] + triangleOffset);

								meshVertices.AddRange(clippedVertices);
								meshUVs.AddRange(clippedUVs);
							}
						}

						// Colours are padded here; the UVs were already added piece by piece.
						for (i = meshColours.Count; i < meshVertices.Count; ++i)
							meshColours.Add(dataIN.colour);
					}
					else
					{
						// The first 12 vertices match the solid grid order, and 12..15 are the
						// inner columns on the top and bottom outer edges. The material tables
						// depend on this exact order.
						meshVertices.Add(new Vector3(x0, y0, 0f));
						meshVertices.Add(new Vector3(x1, y0, 0f));
						meshVertices.Add(new Vector3(x0, y4, 0f));
						meshVertices.Add(new Vector3(x1, y4, 0f));
						meshVertices.Add(new Vector3(x0, y3, 0f));
						meshVertices.Add(new Vector3(x1, y3, 0f));
						meshVertices.Add(new Vector3(x0, y1, 0f));
						meshVertices.Add(new Vector3(x1, y1, 0f));
						meshVertices.Add(new Vector3(x4, y4, 0f));
						meshVertices.Add(new Vector3(x4, y3, 0f));
						meshVertices.Add(new Vector3(x3, y4, 0f));
						meshVertices.Add(new Vector3(x3, y3, 0f));
						meshVertices.Add(new Vector3(x4, y0, 0f));
						meshVertices.Add(new Vector3(x3, y0, 0f));
						meshVertices.Add(new Vector3(x4, y1, 0f));
						meshVertices.Add(new Vector3(x3, y1, 0f));

						for (int i = 0; i < 16; ++i)
							meshColours.Add(dataIN.colour);

						// V and the UV2 v values are flipped with 1 - v on this path only. For
						// example, gap0_v 0.1 becomes 0.9, and the Material defaults step_v 0 and
						// step_y 1 become 1 and 0.
						v0 = 1f - v0;
						v3 = 1f - v3;
						v6 = 1f - v6;
						v9 = 1f - v9;

						v5 = 1f - v5;

						step_v = 1f - step_v;
						gap0_v = 1f - gap0_v;
						gap1_v = 1f - gap1_v;
						step_y = 1f - step_y;

						// One UV per vertex, in the vertex order above.
						meshUVs.Add(new Vector2(u0, v0));
						meshUVs.Add(new Vector2(u9, v0));
						meshUVs.Add(new Vector2(u0, v3));
						meshUVs.Add(new Vector2(u9, v3));
						meshUVs.Add(new Vector2(u0, v6));
						meshUVs.Add(new Vector2(u9, v6));
						meshUVs.Add(new Vector2(u0, v9));
						meshUVs.Add(new Vector2(u9, v9));
						meshUVs.Add(new Vector2(u3, v3));
						meshUVs.Add(new Vector2(u3, v6));
						meshUVs.Add(new Vector2(u6, v3));
						meshUVs.Add(new Vector2(u6, v6));
						meshUVs.Add(new Vector2(u3, v0));
						meshUVs.Add(new Vector2(u6, v0));
						meshUVs.Add(new Vector2(u3, v9));
						meshUVs.Add(new Vector2(u6, v9));

						// Adds eight midline vertices as indices 16..23, the layout the mirrored
						// tables expect. The matching colours and UVs keep every list the same
						// length.
						if (mirrorHorizontally || mirrorVertically)
						{
							meshVertices.Add(new Vector3(x2, y0, 0f));
							meshVertices.Add(new Vector3(x2, y4, 0f));
							meshVertices.Add(new Vector3(x2, y3, 0f));
							meshVertices.Add(new Vector3(x2, y1, 0f));

							meshVertices.Add(new Vector3(x0, y2, 0f));
							meshVertices.Add(new Vector3(x4, y2, 0f));
							meshVertices.Add(new Vector3(x3, y2, 0f));
							meshVertices.Add(new Vector3(x1, y2, 0f));

							for (int i = 0; i < 8; ++i)
								meshColours.Add(dataIN.colour);

							meshUVs.Add(new Vector2(u5, v0));
							meshUVs.Add(new Vector2(u5, v3));
							meshUVs.Add(new Vector2(u5, v6));
							meshUVs.Add(new Vector2(u5, v9));

							meshUVs.Add(new Vector2(u0, v5));
							meshUVs.Add(new Vector2(u3, v5));
							meshUVs.Add(new Vector2(u6, v5));
							meshUVs.Add(new Vector2(u9, v5));
						}

						// Each UV2 places its vertex across the rect: the outer edges get the step
						// values and the inner edges get the gap fractions, in vertex order. For
						// Material the gap values equal the step values, so inner vertices share
						// the outer ones.
						if (dataIN.generateUV2)
						{
							meshUV2s.Add(new Vector2(step_u, step_v));
							meshUV2s.Add(new Vector2(step_x, step_v));

							meshUV2s.Add(new Vector2(step_u, gap0_v));
							meshUV2s.Add(new Vector2(step_x, gap0_v));

							meshUV2s.Add(new Vector2(step_u, gap1_v));
							meshUV2s.Add(new Vector2(step_x, gap1_v));

							meshUV2s.Add(new Vector2(step_u, step_y));
							meshUV2s.Add(new Vector2(step_x, step_y));

							meshUV2s.Add(new Vector2(gap0_u, gap0_v));
							meshUV2s.Add(new Vector2(gap0_u, gap1_v));

							meshUV2s.Add(new Vector2(gap1_u, gap0_v));
							meshUV2s.Add(new Vector2(gap1_u, gap1_v));

							meshUV2s.Add(new Vector2(gap0_u, step_v));
							meshUV2s.Add(new Vector2(gap1_u, step_v));

							meshUV2s.Add(new Vector2(gap0_u, step_y));
							meshUV2s.Add(new Vector2(gap1_u, step_y));

							if (mirrorHorizontally || mirrorVertically)
							{
								// The average of the gaps. 0.1 and 0.8 give 0.45, matching x2 = 45
								// in a rect 100 wide.
								float mid_u = 0.5f * (gap0_u + gap1_u);
								float mid_v = 0.5f * (gap0_v + gap1_v);

								meshUV2s.Add(new Vector2(mid_u, step_v));
								meshUV2s.Add(new Vector2(mid_u, gap0_v));
								meshUV2s.Add(new Vector2(mid_u, gap1_v));
								meshUV2s.Add(new Vector2(mid_u, step_y));

								meshUV2s.Add(new Vector2(step_u, mid_v));
								meshUV2s.Add(new Vector2(gap0_u, mid_v));
								meshUV2s.Add(new Vector2(gap1_u, mid_v));
								meshUV2s.Add(new Vector2(step_x, mid_v));
							}
						}

						// The table is chosen to match the vertex count: 24 vertices with
						// mirroring, 16 without.
						if (dataIN.fill)
						{
							if (mirrorHorizontally || mirrorVertically)
								dataOUT.meshTriangles = meshMaterialFilledTrianglesMirrored;
							else
								dataOUT.meshTriangles = meshMaterialFilledTriangles;
						}
						else if (mirrorHorizontally || mirrorVertically)
							dataOUT.meshTriangles = meshMaterialTrianglesMirrored;
						else
							dataOUT.meshTriangles = meshMaterialTriangles;
					}
					break;
				}
			}
		}

		// The static lists themselves are handed out, so they stay valid only until the next
		// BuildMesh call.
		dataOUT.meshVertices = meshVertices;
		dataOUT.meshColours = meshColours;
		dataOUT.meshUVs = meshUVs;
		dataOUT.meshUV2s = meshUV2s;

		// The local list is used when the Partial path produced triangles or when nothing was
		// built (Total status, an early break, or everything clipped away). Otherwise the shared
		// table chosen above stays in place.
		if (meshTriangles.Count > 0 || meshVertices.Count == 0)
			dataOUT.meshTriangles = meshTriangles;
	}
}
