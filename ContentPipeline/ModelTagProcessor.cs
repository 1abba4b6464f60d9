/*
 * Builds a model with the standard ModelProcessor and attaches a wireframe of it to the model's
 * Tag. Before the build, AddEdges walks the node tree depth-first. For every geometry of every
 * mesh, it reads the index list three at a time. Each triangle adds three index values to one list
 * and six positions to the other, transformed by the mesh's AbsoluteTransform: the three edges
 * a-b, b-c and c-a as start and end pairs. Both lists go into a string-keyed dictionary on the
 * built ModelContent.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace Demo.ContentPipeline
{
    /// <summary>
    /// Builds the model as usual and puts its wireframe into Tag: "Vertices" holds each triangle's
    /// three edges as pairs of model-space positions, ready to draw as a line list, and "Polygons"
    /// the triangle indices.
    /// </summary>
    [ContentProcessor(DisplayName = "Model - Wireframe Tag")]
    public class ModelTagProcessor : ModelProcessor
    {
        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            var vertices = new List<Vector3>();
            var polygons = new List<short>();
            AddEdges(input, vertices, polygons);

            ModelContent model = base.Process(input, context);
            model.Tag = new Dictionary<string, object> { { "Vertices", vertices }, { "Polygons", polygons } };
            return model;
        }

        private static void AddEdges(NodeContent node, List<Vector3> vertices, List<short> polygons)
        {
            var mesh = node as MeshContent;
            if (mesh != null)
            {
                foreach (GeometryContent geometry in mesh.Geometry)
                {
                    IList<Vector3> positions = geometry.Vertices.Positions;
                    IndexCollection indices = geometry.Indices;
                    // The index list is read in whole triangles, so a trailing one or two indices
                    // that cannot form a triangle are skipped.
                    for (int i = 0; i + 2 < indices.Count; i += 3)
                    {
                        for (int corner = 0; corner < 3; corner++)
                        {
                            polygons.Add((short)indices[i + corner]);
                            vertices.Add(Vector3.Transform(positions[indices[i + corner]], mesh.AbsoluteTransform));
                            // (corner + 1) % 3 wraps the last corner back to the first, so corner
                            // 2 pairs with corner 0 and closes the triangle.
                            vertices.Add(Vector3.Transform(positions[indices[i + (corner + 1) % 3]], mesh.AbsoluteTransform));
                        }
                    }
                }
            }
            // The recursion runs after the node's own mesh, so a parent's edges come before its
            // children's in both lists.
            foreach (NodeContent child in node.Children)
            {
                AddEdges(child, vertices, polygons);
            }
        }
    }
}
