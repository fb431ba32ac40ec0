namespace ObriRex
{
    public static class Constants
    {
        // High nibble of byte 2 of a dot packet: the code layout the packet carries.
        public const int Flag4X = 0x40; //0100 xxxx
        public const int Flag6X = 0x60; //0110 xxxx
        public const int Flag7X = 0x70; //0111 xxxx
        public const int Flag8X = 0x80; //1000 xxxx
        public const int FlagAX = 0xA0; //1010 xxxx
        public const int FlagBX = 0xB0; //1011 xxxx

        /// <summary>
        /// Offsets in the 21-byte dot record that SplitData builds and ProcessEachDot_OID4 reads.
        /// Multi-byte fields are low byte first.
        /// </summary>
        public enum PenDotIndex
        {
            point_counter_offset = 0,
            oid_pageID_offset = 1,  // high byte of gSID * 1024 + gBID
            oid_media_offset = 2,   // OID
            pageID_offset = 3,      // low byte of gSID * 1024 + gBID
            page_offset_offset = 4, // PID
            abs_x_offset = 5,       // 2 bytes
            abs_fx_offset = 7,
            abs_y_offset = 8,       // 2 bytes
            abs_fy_offset = 10,
            force_offset = 11,      // 2 bytes
            time_offset = 13,       // 4 bytes of seconds, then 2 bytes of milliseconds
            angle_offset = 19,      // 2 bytes
        }
    }
}
