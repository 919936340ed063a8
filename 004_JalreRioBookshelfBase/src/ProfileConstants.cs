/*
 * Fixed array sizes for marshaling the name, description and hardware address fields of the native
 * adapter-info structure.
 */
using System;

namespace JalreRio.Bookshelf.Base
{
    public class ProfileConstants
    {
        public const Int32 MAX_ADAPTER_NAME_LENGTH = 260;
        public const Int32 MAX_ADAPTER_DESCRIPTION_LENGTH = 132;
        public const Int32 MAX_ADAPTER_ADDRESS_LENGTH = 8;
    }
}
