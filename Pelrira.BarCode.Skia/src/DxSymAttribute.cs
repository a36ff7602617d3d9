/*
 * Indexes symbol properties from 0 to 13 in declaration order: symbol size, data region size and
 * layout, mapping matrix size, interleaving, and error word and correction counts per block and
 * per symbol.
 */
namespace Pelrira.BarCode.Skia
{
    internal enum DxSymAttribute
    {
        DxSymAttribSymbolRows = 0,
        DxSymAttribSymbolCols,
        DxSymAttribDataRegionRows,
        DxSymAttribDataRegionCols,
        DxSymAttribHorizDataRegions,
        DxSymAttribVertDataRegions,
        DxSymAttribMappingMatrixRows,
        DxSymAttribMappingMatrixCols,
        DxSymAttribInterleavedBlocks,
        DxSymAttribBlockErrorWords,
        DxSymAttribBlockMaxCorrectable,
        DxSymAttribSymbolDataWords,
        DxSymAttribSymbolErrorWords,
        DxSymAttribSymbolMaxCorrectable
    }
}
