/*
 * Disposable vertex batch for models. Vertices are added one at a time or replaced from an array
 * with a length, then Bake is called with isDynamic. Bind and Draw render the batch, either whole
 * or from a start index and count, optionally with a BeginModeEnum.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    public interface IModelRenderBatch : IDisposable
    {
        ModelRenderBatchSettings Settings { get; set; }

        int VerticeCount { get; }

        List<VertexPositionTexcoordNormalScale> Vertices { get; }

        void AddVertice(VertexPositionTexcoordNormalScale vertice);

        void UpdateVertices(VertexPositionTexcoordNormalScale[] vertices, int length);

        void Bake(bool isDynamic);

        void Bake(bool isDynamic, VertexPositionTexcoordNormalScale[] vertices);

        void Bind();

        void Draw();

        void Draw(BeginModeEnum beginMode);

        void Draw(int startIndex, int count);

        void Draw(int startIndex, int count, BeginModeEnum beginMode);
    }
}
