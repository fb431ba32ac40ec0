/*
 * One vertex for Direct3D drawing: a position, a packed 32-bit color and a texture coordinate.
 */
namespace FFPlay.D3D
{
    internal struct VERTEX
    {
        /// D3DXVECTOR3->FLOAT[3]
        public global::SharpDX.Vector3 pos;

        /// DWORD->unsigned int

        public uint color;



        /// D3DXVECTOR2->FLOAT[2]

        public global::SharpDX.Vector2 texPos;
    }
}
