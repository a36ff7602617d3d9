/*
 * Writes doubles as raw JSON text formatted with App.Text.StringTable.NumberFormat() in the
 * invariant culture, and reads them with the reader's own number parsing.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Buffers;

internal sealed class DoubleJsonConverter : JsonConverter<double>
{
    public override double Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return reader.GetDouble();
    }

    public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options)
    {
        // Because validation stays on, the writer throws whenever the formatted text is not a
        // valid JSON value.
        writer.WriteRawValue(value.ToString(App.Text.StringTable.NumberFormat(), System.Globalization.CultureInfo.InvariantCulture),
            skipInputValidation: false);
    }
}
