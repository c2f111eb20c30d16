/*
 * A fixed grid of points stored row by row, each flagged free or taken. It converts between grid
 * and world units by a fixed scale, marks a roughly circular area as taken, and collects the
 * points still free into a pool.
 */
using System;
using System.Collections;
using UnityEngine;

namespace GarneRa.utility
{
public class GridPoint
{
    public bool free;
    public Point coord;

    public GridPoint(int _x, int _y)
    {
        free = true;
        coord = new Point(_x, _y);
    }
}

public class Grid2D
{
    readonly float m_gridScale;
    public GridPoint[] GridXy;
    public ArrayList FreeGrid = new ArrayList();
    
    public Grid2D(float _gridScale, int _sizeX, int _sizeY)
    {
        GridXy = new GridPoint[_sizeY * _sizeX];
        m_gridScale = _gridScale;

        for (int x = 0; x < _sizeX; x++)
        {
            for (int y = 0; y < _sizeY; y++)
            {
                // Row-major layout: index = y·sizeX + x, so (2,1) in a 5-wide grid is index 7.
                int index = y * _sizeX + x;
                GridXy[index] = new GridPoint(x, y);
            }
        }
    }

    /// <summary>
    /// Clears the given pool and fills it with every free point, scanning the given size.
    /// </summary>
    public void UpdateGridPool(int _sizeX, int _sizeY, ref ArrayList _gridPoolXy)
    {
        // _sizeX must equal the width used at construction, or the computed indices shift across
        // rows.
        _gridPoolXy.Clear();
        for (int x = 0; x < _sizeX; x++)
        {
            for (int y = 0; y < _sizeY; y++)
            {
                int index = y * _sizeX + x;
                if (GridXy[index].free)
                {
                    _gridPoolXy.Add(GridXy[index]);
                }
            }
        }
    }

    public Vector3 ConvertGridToWorld(int _posX, int _posY, int _posZ)
    {
        return new Vector3(_posX * m_gridScale, _posY * m_gridScale, _posZ * m_gridScale);
    }

    public float ConvertGridToWorld(int _radius)
    {
        return _radius * m_gridScale;
    }

    public int ConvertWorldToGrid(float _radius)
    {
        // The cast truncates toward zero, so 2.9 at scale 1 gives 2.
        return (int) (_radius / m_gridScale);
    }


    public void FillCircle(int _posX, int _posY, int _radius, int _sizeX, int _sizeY)
    {
        // Covers rows posY−radius up to posY+radius−1; rows outside the grid are skipped.
        int radiusDouble = 2 * _radius;
        for (int i = 0; i < radiusDouble; i++)
        {
            if ((_posY - _radius + i < 0) || (_posY - _radius + i >= _sizeY))
            {
                continue;
            }
            // Row width is 2r·√cos(π/2·d/r), where d is the row's offset from centre. With r=4,
            // d=0 gives 8, d=−2 gives 6, and d=−4 gives 0.
            var lengthCircle = (int) (Math.Sqrt(Math.Cos((Math.PI / 2) * (i - _radius) / _radius)) * radiusDouble);
            var index = _posX - (lengthCircle / 2);

            // A span starting left of the grid is shortened by the overhang and starts at column
            // 0.
            if (index < 0)
            {
                lengthCircle += index;
                index = 0;
            }

            // When the span reaches the right edge, its length becomes sizeX−index, so it ends at
            // the last column.
            if (index + lengthCircle >= _sizeX)
            {
                lengthCircle -= index + lengthCircle - _sizeX;
            }

            // The whole span lies within one row.
            int gridIndex = (_posY - _radius + i) * _sizeX + index;
            for (int j = 0; j < lengthCircle; j++)
            {
                GridXy[gridIndex + j].free = false;
            }
        }
    }
}    
}
