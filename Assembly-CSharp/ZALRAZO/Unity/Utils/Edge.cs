/*
 * A line segment between two points, with UVs, a cached direction and length, and a list of
 * neighbouring edges that share an endpoint. SetNeighbors fills that list from a candidate list.
 * Merge absorbs an adjacent edge into this one and repoints that edge's neighbours here. Equality
 * compares endpoints in either order, while the hash stays reference-based.
 */
using ZALRAZO.Core.Unity.Extensions;
using System.Collections.Generic;
using UnityEngine;
using Color = UnityEngine.Color;
using GameObject = UnityEngine.GameObject;

namespace ZALRAZO.Unity.Utils
{
	public class Edge
	{
		public Vector3 A;
		public Vector3 B;

		public Vector2 uvA;
		public Vector2 uvB;

		public Vector3 direction;
		public float   length;

		public List<Edge> neighbors = new();

		public Edge( Vector3 A, Vector3 B )
		{
			this.A    = A;
			this.B    = B;
			direction = ( B - A ).normalized;
			length    = Vector3.Distance( A, B );
		}

		public void SetNeighbors( List<Edge> edges )
		{
			neighbors.Clear();
			for ( int i = 0; i < edges.Count; i++ )
			{
				// Both `!=` and `neighbors.Contains` go through the endpoint-based `==`. So any
				// edge with the same two endpoints as this one is skipped, along with this edge
				// itself, and duplicates are added once.
				if ( Contains( edges[i] ) && edges[i] != this && !neighbors.Contains( edges[i] ) ) { neighbors.Add( edges[i] ); }
			}
		}

		public bool Contains( Edge edge )
		{
			return edge.A.EqualsTo( A ) ||
				   edge.B.EqualsTo( A ) ||
				   edge.A.EqualsTo( B ) ||
				   edge.B.EqualsTo( B );
		}

		public bool Contains( Vector3 point )
		{
			return A.EqualsTo( point ) || B.EqualsTo( point );
		}

		/// <summary>
		/// The checks run in order, so if both endpoints match, A is returned.
		/// </summary>
		public Vector3 GetCommonPoint( Edge edge )
		{
			if ( edge.A.EqualsTo( A ) ) { return A; }

			if ( edge.B.EqualsTo( A ) ) { return A; }

			if ( edge.A.EqualsTo( B ) ) { return B; }

			if ( edge.B.EqualsTo( B ) ) { return B; }

			return Vector3.zero;
		}

		/// <summary>
		/// This edge and e are expected to share an endpoint. Example: this (0,0,0)-(1,0,0) with e
		/// (1,0,0)-(2,0,0) gives common (1,0,0), and this becomes (0,0,0)-(2,0,0) with length 2.
		/// </summary>
		public void Merge( Edge e )
		{
			Vector3 common = GetCommonPoint( e );
			A      = A == common ? B : A;
			B      = e.A == common ? e.B : e.A;
			length = Vector3.Distance( A, B );

			neighbors.Remove( e );
			for ( int i = 0; i < e.neighbors.Count; i++ )
			{
				if ( e.neighbors[i] == this ) { continue; }

				neighbors.Add( e.neighbors[i] );
				// e's neighbours drop e and gain this edge, so e is left out of the graph.
				e.neighbors[i].neighbors.Remove( e );
				e.neighbors[i].neighbors.Add( this );
			}
		}

		public void SetUvs( Vector2 uvA, Vector2 uvB )
		{
			this.uvA = uvA;
			this.uvB = uvB;
		}

		public void Draw( Color color, float duration = 0f, Transform transform = null )
		{
			if ( transform == null ) { Debug.DrawLine( A, B, color, duration ); }
			else { Debug.DrawLine( transform.TransformPoint( A ), transform.TransformPoint( B ), color, duration ); }
		}

		public void CreateObjects( Transform transform = null )
		{
			// All created objects go under one shared root named "Edges", which is found or
			// created on demand.
			GameObject edges = GameObject.Find( "Edges" );
			if ( edges == null ) { edges = new GameObject( "Edges" ); }

			GameObject edge = new( "edge" + GetHashCode() );
			edge.transform.SetParent( edges.transform );

			GameObject pointA = new( "A" );
			pointA.transform.SetParent( edge.transform );
			pointA.transform.position = transform == null ? A : transform.TransformPoint( A );

			GameObject pointB = new( "B" );
			pointB.transform.SetParent( edge.transform );
			pointB.transform.position = transform == null ? B : transform.TransformPoint( B );
		}

		public static bool operator ==( Edge lEdge, Edge rEdge )
		{
			if ( ReferenceEquals( lEdge, rEdge ) ) { return true; }

			if ( lEdge is null || rEdge is null ) { return false; }

			// Endpoint order is ignored: (p,q) equals (q,p).
			return ( rEdge.A.EqualsTo( lEdge.A ) || rEdge.A.EqualsTo( lEdge.B ) ) &&
				   ( rEdge.B.EqualsTo( lEdge.A ) || rEdge.B.EqualsTo( lEdge.B ) );
		}

		public static bool operator !=( Edge lEdge, Edge rEdge )
		{
			return !( lEdge == rEdge );
		}

		public override bool Equals( object obj ) { return this == obj as Edge; }

		public override int GetHashCode() => base.GetHashCode();

		public override string ToString() => GetHashCode().ToString();
	}
}
