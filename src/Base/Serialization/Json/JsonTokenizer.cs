/*
 * JSON token kinds, plus a token struct with fields for string, number and boolean content.
 */
using System;
using Base.Utils;

namespace Base.Serialization.Json
{
    public enum TokenKind
    {
        Separator,
        String,
        Number,
        Bool,
        Null,
        EndOfStream
    }

    public struct Token
    {
        public TokenKind Kind;
        public string String;
        public double Number;
        public bool Bool;
    }
}
