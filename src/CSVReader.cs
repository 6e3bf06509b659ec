using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads CSV text (RFC 4180) one record at a time: comma-separated fields, quoted fields may hold
/// commas, line breaks and doubled quotes; records end at CRLF, LF or CR.
/// </summary>
public class CSVReader
{
    private readonly string _text;
    private int _position;

    public CSVReader(TextAsset asset) : this(asset.text)
    {
    }

    public CSVReader(string text)
    {
        _text = text ?? string.Empty;
    }

    /// <summary>
    /// The fields of the next record, or null once the text is used up.
    /// </summary>
    public List<string> ReadCSV()
    {
        if (_position >= _text.Length)
            return null;

        var fields = new List<string>();
        var field = new StringBuilder();
        bool quoted = false;
        while (_position < _text.Length)
        {
            char c = _text[_position++];
            if (quoted)
            {
                if (c != '"')
                    field.Append(c);
                else if (_position < _text.Length && _text[_position] == '"')
                    field.Append(_text[_position++]);
                else
                    quoted = false;
            }
            else if (c == '"')
                quoted = true;
            else if (c == ',')
            {
                fields.Add(field.ToString());
                field.Length = 0;
            }
            else if (c == '\r' || c == '\n')
            {
                if (c == '\r' && _position < _text.Length && _text[_position] == '\n')
                    _position++;
                break;
            }
            else
                field.Append(c);
        }
        fields.Add(field.ToString());
        return fields;
    }
}
