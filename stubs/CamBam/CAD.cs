// Stand-in for CamBam's drawing (CamBam.CAD): plain lists of polylines on layers, nothing drawn.
using System.Collections.Generic;
using System.Drawing;

namespace CamBam.CAD
{
    public class Entity
    {
    }

    public struct Point3F
    {
        public double X;
        public double Y;
        public double Z;
    }

    public struct PolylineItem
    {
        public Point3F Point;
    }

    public class Polyline : Entity
    {
        public string Tag;
        public List<PolylineItem> Points = new List<PolylineItem>();

        public void Add(double x, double y, double z)
        {
            Points.Add(new PolylineItem { Point = new Point3F { X = x, Y = y, Z = z } });
        }

        /// <summary>
        /// A polyline is one already: gives a copy of itself.
        /// </summary>
        public Polyline[] ConvertToPolylines(bool closed)
        {
            return new[] { new Polyline { Tag = Tag, Points = new List<PolylineItem>(Points) } };
        }
    }

    public class Layer
    {
        public string Name;
        public Color Color;
        public List<Entity> Entities = new List<Entity>();
    }

    public class CADFile
    {
        public List<Layer> Layers = new List<Layer>();
        private Layer activeLayer;

        public CADFile()
        {
            activeLayer = CreateLayer("Default");
        }

        public Layer CreateLayer(string name)
        {
            Layer layer = new Layer { Name = name };
            Layers.Add(layer);
            return layer;
        }

        public void SetActiveLayer(string name)
        {
            activeLayer = Layers.Find(layer => layer.Name == name);
        }

        public void Add(Entity entity)
        {
            activeLayer.Entities.Add(entity);
        }
    }
}
