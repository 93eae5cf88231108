/*
 * Platform that walks a list of path points in tile units, moving by speed on each axis every
 * physics step. When it comes within 0.14 tiles of the current point on both axes, it snaps to
 * that point and picks the next one. A path whose last point equals its first loops; any other
 * path runs back and forth between its ends.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class EntityOnPath : Platform 
{
	public enum DIRECTIONS {UP, DOWN, LEFT, RIGHT};
	public List<Vector2> pathPoints = new List<Vector2>();
	
	/// <summary>
	/// Index 0 is the starting point, so movement begins toward point 1. A path needs at least two
	/// points.
	/// </summary>
	protected int currentPoint = 1;
	protected bool pathOutBound = true;
	protected bool loop;

	public float speed = 1;

	protected float xPos;
	protected float yPos;
	
	protected float offsetX;
	protected float offsetY;

	public DIRECTIONS direction;
	
	public void addPathPoint(Vector2 point)
	{
		pathPoints.Add(point);
		if (pathPoints.Count > 1 && pathPoints[pathPoints.Count - 1] == pathPoints[0])
		{
			loop = true;
		}
	}
	
	
	public void assignPath(EntityOnPath objRef)
	{
		if (pathPoints.Count > 0) return;
		
		List<Vector2> objRefPath = objRef.pathPoints;
		// Copies the other entity's path, shifted so its first point lands on this entity's tile.
		// For example, a path starting at (2, 3) with this entity at (160, 80) gives an offset of
		// (8, 2). An existing path is never replaced.
		Vector2 offset = new Vector2(transform.localPosition.x / 16, transform.localPosition.y / 16) - objRefPath[0];
		
		for (int i = 0; i < objRefPath.Count; i++)
		{
			pathPoints.Add(new Vector2(objRefPath[i].x + offset.x, objRefPath[i].y + offset.y));
		}
		
		loop = objRef.loop;
	}


	public virtual void FixedUpdate()
	{
		if (pathPoints.Count == 0) return;
		xPos = transform.localPosition.x / 16 + offsetX;
		yPos = transform.localPosition.y / 16 + offsetY;
		
		pathTargetControl();
		
		
		if (Mathf.Abs(pathPoints[currentPoint].x - xPos) >= 0.14f)
		{
			if (pathPoints[currentPoint].x < xPos) 
			{
				transform.Translate(new Vector3 (-speed, 0, 0));
				direction = DIRECTIONS.LEFT;
			}
			
			else if (pathPoints[currentPoint].x > xPos)
			{
				transform.Translate(new Vector3 (speed, 0, 0));
				direction = DIRECTIONS.RIGHT;
			}
		}
		
		
		if (Mathf.Abs(pathPoints[currentPoint].y - yPos) >= 0.14f)
		{
			if (pathPoints[currentPoint].y < yPos) 
			{
				transform.Translate(new Vector3 (0, -speed, 0));
				direction = DIRECTIONS.DOWN;
			}
			
			else if (pathPoints[currentPoint].y > yPos)
			{
				transform.Translate(new Vector3 (0, speed, 0));
				direction = DIRECTIONS.UP;
			}
		}
	}
	
	
	public void pathTargetControl()
	{
		if (pathPoints.Count > 0)
		{
			if (Mathf.Abs(xPos - pathPoints[currentPoint].x) < 0.14f)
			{
				if (Mathf.Abs(yPos - pathPoints[currentPoint].y) < 0.14f)
				{
					xPos = transform.localPosition.x / 16 + offsetX;
					yPos = transform.localPosition.y / 16 + offsetY;
					
					// Snapping removes the drift left inside the 0.14 tolerance before the entity
					// turns toward the next point.
					transform.localPosition = new Vector3(pathPoints[currentPoint].x * 16, pathPoints[currentPoint].y * 16, transform.position.z) + new Vector3(-offsetX * 16, -offsetY * 16, 0);
					
					findNextPoint();
				}
				
			}
		}
	}
	
	
	public void findNextPoint()
	{	
		if (pathOutBound)
		{
			// With 4 points and no loop, index 3 goes to 4, which is past the end, so travel turns
			// inbound at index 2. A looping path jumps back to 1 instead, because its last point
			// repeats point 0.
			currentPoint ++;
			
			if (currentPoint >= pathPoints.Count)
			{
				if (loop) currentPoint = 1;
				else
				{
					pathOutBound = false;
					currentPoint -= 2;
				}
			}
		}
		else
		{
			// Inbound, index 0 going to -1 resets to 1 and outbound again. A looping path jumps to
			// Count - 2, skipping the duplicate end point.
			currentPoint --;
			
			if (currentPoint < 0)
			{
				if (loop) currentPoint = pathPoints.Count - 2;
				else
				{
					pathOutBound = true;
					currentPoint = 1;
				}
			}
		}
	}
	
	
	public void switchDirection()
	{
		// Reverses travel and retargets at once: an outbound walker heading to point 3 turns back
		// toward point 2.
		pathOutBound = !pathOutBound;
		findNextPoint();
	}
}
