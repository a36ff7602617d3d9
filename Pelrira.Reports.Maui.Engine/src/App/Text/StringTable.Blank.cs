// The texts behind StringTable are not shipped with the source: EncodedData is not part of it and
// no text is recreated here. This static constructor fills every Cache slot with String.Empty and
// sets EncodedData to an empty array, so every accessor returns an empty string and none throws.
using System;

namespace App.Text
{
    internal partial class StringTable
    {
        static StringTable() {
            EncodedData=Array.Empty<byte>();
            Cache=new String[2355];
            Array.Fill(Cache,String.Empty);
        }
    }
}
