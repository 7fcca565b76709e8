namespace Asn1Codec {
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using Support;

/// <summary>
/// <code>JsonEventReader</code> is helper class for parsing JSON stream.
/// </summary>
internal class JsonEventReader: ScriptedSession {
    /// <summary>
    /// Parsing Results
    /// </summary>
    public const int TokenEnd = -1;
    public const int TokenWhitespace = 0;
    public const int TokenObjectStart = 1;
    public const int TokenArrayStart = 2;
    public const int TokenString = 3;
    public const int TokenNumber = 4;
    public const int TokenBoolean = 5;
    public const int TokenNull = 6;
    public const int TokenPunctuation = 7;
    private int tokenStart = 0;
    private int position = 0;
    private int bufferLength = 0;
    /// <summary>
    /// Holds decoded text from tokenStart on; FillBuffer drops the consumed prefix, so positions
    /// are relative to the current token.
    /// </summary>
    private System.Text.StringBuilder buffer = new System.Text.StringBuilder();
    private StreamAdapter inputStream;
    private Decoder utf8Decoder = Encoding.UTF8.GetDecoder();
    private System.Text.StringBuilder output = new System.Text.StringBuilder();
    private IJsonArrayEvents seh;
    public void SetInput(StreamAdapter input) {
        inputStream = input;
    }

    public string GetOutput() {
        return output.ToString();
    }

    public JsonEventReader(Object parser, Object t) : base(t) {
        if (parser is IJsonArrayEvents) {
            seh = (IJsonArrayEvents) parser;
        }
    }

    /// <summary>
    /// Reads top-level values until the tokenizer reports the end.
    /// </summary>
    public void Parse() {
        output = new StringBuilder();
        FillBuffer();
        while (ReadValue());
    }

    //
    // JavaScript Object Notation(RFC 4627) BNF
    //
    // JSON-text  = object / array
    // Object  = "{" ws [ member *(*(value-seperator) ws member) ] ws "}"
    // member = string : JSON-value
    // array = "[" ws [ JSON-value *(value-seperator ws JSON-value) ] ws "]"
    // JSON-value = JSON-string / JSON-number / JSON-object / JSON-array / JSON-true / JSON-false / JSON-null
    // JSON-string = "\"" *char "\""
    // char = unescaped / escape (
    // %x22 /          ; "    quotation mark  U+0022
    // %x5C /          ; \    reverse solidus U+005C
    // %x2F /          ; /    solidus         U+002F
    // %x62 /          ; b    backspace       U+0008
    // %x66 /          ; f    form feed       U+000C
    // %x6E /          ; n    line feed       U+000A
    // %x72 /          ; r    carriage return U+000D
    // %x74 /          ; t    tab             U+0009
    // %x75 4HEXDIG )  ; uXXXX                U+XXXX
    // JSON-number =  [ minus ] int [ frac ] [ exp ]
    // decimal-point = %x2E       ; .
    // digit1-9 = %x31-39         ; 1-9
    // e = %x65 / %x45            ; e E
    // exp = e [ minus / plus ] 1*DIGIT
    // frac = decimal-point 1*DIGIT
    // int = zero / ( digit1-9 *DIGIT )
    // JSON-true  = %x74.72.75.65  ; true
    // JSON-false = %x66.61.6c.73.65   ; false
    // JSON-null  = %x6e.75.6c.6c  ; null
    //
    // Started at JSON-text
    private bool ReadValue() {
        int nextToken = NextTokenType();
        switch (nextToken) {
            // A '\0' character in the buffer means end of input.
            case TokenEnd :
                return false;
            // NextTokenType has already consumed whitespace, so this branch emits nothing more.
            case TokenWhitespace:
                ReadWhitespace();
                break;
            case TokenObjectStart:
                //Object
                ReadObject();
                break;
            case TokenArrayStart:
                //Array
                ReadArray();
                break;
            case TokenString:
                //String
                ReadString();
                break;
            case TokenNumber:
                //Number
                ReadNumber();
                break;
            case TokenBoolean:
                //True or False
                ReadBoolean();
                break;
            case TokenNull:
                //Null
                ReadNull();
                break;
        }

        return true;
    }

    //parse object
    private void ReadObject() {

        Skip("{"); //skip '{'
        ReadWhitespace();
        if (position < bufferLength && buffer[position] == '}') {
            Skip("}"); //Skip '}'
            return;
        }

        char ch;
        while (true) {
            // ReadString consumes leading whitespace itself; an empty object "{}" is handled
            // before this loop, so a key string is required here.
            ReadString();
            ReadWhitespace(); // Skip blank
            Skip(":"); // skip ':'
            ReadValue();
            ReadWhitespace();
            // This check runs after ReadWhitespace, which may refill the buffer, so position is
            // valid at this point.
            ch = buffer[position];
            if (ch != ',') {
                break;
            }
            Skip(","); //skip ','
        }
        if (ch == '}') {
            Skip("}"); //Skip '}'
            return;
        }
        // The message names the characters that are allowed at this point.
        throw new MailException("Can not find the ',' or '}'.");
    }

    //parse array
    private void ReadArray() {

        Skip("["); //Skip '['
        ReadWhitespace();
        if (position < bufferLength && buffer[position] == ']') {
            Skip("]"); // Skip ']'
            return;
        }

        char ch;
        while (true) {
            // An empty array "[]" is handled before this loop, because ']' is not a
            // value start.
            ReadValue();
            ReadWhitespace();
            ch = buffer[position];
            if (ch != ',') {
                break;
            }
            Skip(","); // Skip ','
        }
        if (ch == ']') {
            Skip("]"); // Skip ']'
            return;
        }
        throw new MailException("Can not find the ',' or ']'.");
    }
    
     // Get the next type which is token_object, token_array...
    private int NextTokenType() {
        ReadWhitespace();
        
		if (position >= bufferLength) {
			return TokenEnd;
		}
		// The end of the stream is also seen as '\0' if the decoded text held one.
		switch (buffer[position])
		{
		case '{' :
			return TokenObjectStart;
		case '[' :
			return TokenArrayStart;
		case '"' :
			return TokenString;
		case 't' :
		case 'f' :
			return TokenBoolean;
		case 'n' :
			return TokenNull;
		case '-' :
		case '0' :
		case '1' :
		case '2' :
		case '3' :
		case '4' :
		case '5' :
		case '6' :
		case '7' :
		case '8' :
		case '9' :
			return TokenNumber;
		case '\0' :
			return TokenEnd;
		default:
			throw new MailException("Failed to get next type.");
		}
	}

    // Read the blanks:space, tab, return and line feed.
    private void ReadWhitespace() {
        // Sets tokenStart so a refill during the scan keeps the whitespace run in the buffer.
        tokenStart = position;
        while (position < bufferLength) {
            char ch = buffer[position];
            if (ch != ' ' && ch != '\t' && ch != '\r' && ch != '\n') {
                break;
            }
            Advance();
        }

        if (tokenStart != position) {
            String str = Extract(tokenStart, position);
            Emit(TokenWhitespace, str);
        }
    }

    //Parse String.
    //start with '"', end with '"', support escape
    //after call this function, stream start with '"'
    private void ReadString() {

        // Skip blank
        ReadWhitespace();

        if (buffer[position] != '"') {
            throw new MailException("Failed to read string, '\"' missing.");
        }

        // The emitted string includes both quote characters and the escapes as written, with no
        // unescaping.
        tokenStart = position;

        Advance(); //Skip '"'

        while (true) {
            if (position >= bufferLength) {
                throw new MailException("Failed to read string, miss '\"'");
            }
            
            char ch = buffer[position];
            Advance();
            
			if (ch == '"')
			{
				break;
			}
			else if (ch == '\\')
			{
				// Advance may have refilled the buffer, so the escape character is read only after
				// that.
				ch = buffer[position];
				Advance();

				switch (ch)
				{
					//\"
					case '"' :
					//\\
					case '\\' :
					//\/
					case '/' :
					//\b
					case 'b' :
					//\f
					case 'f' :
					//\n
					case 'n' :
					//\r
					case 'r' :
					//\t
					case 't' :
						{
							break;
						}
					//\u0000
					case 'u' :
						{
							// Skips four characters without checking that they are hex digits.
							for (int i = 0; i < 4; i++)
							{
								Advance();
							}
							break;
						}
					default:
						throw new MailException("Invalid charactor following the '\\'");
				}
			}
		}

        if (tokenStart != position) {
            String str = Extract(tokenStart, position);
            Emit(TokenString, str);
        }
    }

    //parse number
    private void ReadNumber() {
        tokenStart = position;

        if (buffer[position] == '-') {
            Advance();
            if (position >= bufferLength) {
                throw new MailException("Failed to read number.");
            }
        }
        
        // Only one leading zero is taken, so "012" stops after "0" and the following digits go to
        // the next read.
        if (buffer[position] == '0') {
            Advance();
        } else if (buffer[position] >= '1' && buffer[position] <= '9') {
            Advance();
            while (position < bufferLength && (buffer[position] >= '0' && buffer[position] <= '9')) {
                Advance();
            }
        }
        
        if (position < bufferLength && buffer[position] == '.') {
            Skip("."); //Skip '.'
            while (position < bufferLength && (buffer[position] >= '0' && buffer[position] <= '9')) {
                Advance();
            }
        }

        //read exp
        if (position < bufferLength) {
            if (buffer[position] == 'e' || buffer[position] == 'E') {
                if (buffer[position] == 'e') {
                    Skip("e"); //Skip 'e'
                } else if (buffer[position] == 'E') {
                    Skip("E"); //Skip 'E'
                }

                //read sign
                if (position < bufferLength && (buffer[position] == '-' || buffer[position] == '+'))
                {
                    Advance(); //Skip '-' or '+'
                }

                //read number
                while (position < bufferLength && (buffer[position] >= '0' && buffer[position] <= '9')) {
                    Advance();
                }
            }
        }

        if (tokenStart != position) {
            String str = Extract(tokenStart, position);
            Emit(TokenNumber, str);
        }
    }

    //parse boolean, start with 't' or 'f'
    private void ReadBoolean() {
        tokenStart = position;
        // Refills first so a literal split across reads is complete; the check needs one character
        // after the literal.
        if (position + 4 >= bufferLength) {
            FillBuffer();
        }
        // Uses a strict bound, so "true" at the very end of the input, with nothing after it, is
        // rejected.
        if (position + 4 < bufferLength && Extract(position, position + 4).Equals("true")) {
            position += 4;
            Emit(TokenBoolean, "true");
        } else {
            if (position + 5 >= bufferLength) {
                FillBuffer();
            }
            if (position + 5 <= bufferLength && Extract(position, position + 5).Equals("false")) {
                position += 5;
                Emit(TokenBoolean, "false");
            } else {
                throw new MailException("Failed to read 'true' or 'false'.");
            }
        }
    }
    
    //parse null
    private void ReadNull() {
        tokenStart = position;
        if (position + 4 >= bufferLength) {
            FillBuffer();
        }
        if (position + 4 < bufferLength && Extract(position, position + 4).Equals("null")) {
            position += 4;
            Emit(TokenNull, "null");
        } else {
            throw new MailException("Failed to read 'null'.");
        }
    }
    
    // Skip the 'str' from current position.
    private void Skip(String str) {
        int length = str.Length;
        // Extract throws if the buffer holds fewer characters than str.
        String s = Extract(position, position + length);
        if (s.Equals(str)) {
            for (int i = 0; i < length; i++) {
                Advance();
            }
            Emit(TokenPunctuation, s);
        } else {
            throw new MailException("Failed to skip string.");
        }
    }

    //get the n..m charactors string value
    private String Extract(
        int nIndex1,
        int nIndex2
    ) {
        return buffer.ToString(nIndex1, nIndex2 - nIndex1);
    }

    // Skip one charactor
    private void Advance() {
        // Refills exactly when the last buffered character is consumed, so buffer[position] stays
        // readable while input remains.
        position++;
        if (position == bufferLength) {
            FillBuffer();
        }
    }

    //Read Stream
    private void FillBuffer() {
        // Reads at most 4096 bytes per call; the decoder keeps the start of a multibyte UTF-8
        // sequence split at the boundary until the next call completes it.
        byte[] bytes = new byte[4096];

        try {
            inputStream.ReadBytes(bytes, 0, bytes.Length);
            char[] chars = new char[utf8Decoder.GetCharCount(bytes, 0, bytes.Length)];
            buffer.Append(chars, 0, utf8Decoder.GetChars(bytes, 0, bytes.Length, chars, 0));
            // Drops text before the current token so the buffer does not keep growing; position
            // moves back by the same amount.
            if (tokenStart > 0) {
                buffer.Remove(0, tokenStart);
            }
            position -= tokenStart;
            tokenStart = 0;
            bufferLength = buffer.Length;
		}
		catch(Exception)
		{			
		}
	}

    /// <summary>
    /// Each token goes to the handler's event callbacks, then through ParseArray, which may replace
    /// the text before it is appended to the output.
    /// </summary>
    public void Emit(
        int type,
        String str
    ) {
        // Without a handler nothing is written to the output.
        if (seh != null) {
            switch (type) {
                case TokenWhitespace:
                    seh.FireIgnorableWhitespace(str);
                    break;

                case TokenString:
                case TokenNumber:
                case TokenBoolean:
                case TokenNull:
                    seh.FireCharacters(str);
                    break;

                case TokenPunctuation:
                    if (str.Equals("{") || str.Equals("[")) {
                        seh.FireStartElement(str);
                    }

                    if (str.Equals("}") || str.Equals("]")) {
                        seh.FireEndElement(str);
                    }

                    break;

                default:
                    break;
            }

            // Check Filter
			String[] tokens = new String[1];
			tokens[0] = str;
			seh.ParseArray(type, tokens);
			
			// The possibly rewritten token is what appears in GetOutput.
			str = tokens[0];
            output.Append(str);
        }
    }
}
}
