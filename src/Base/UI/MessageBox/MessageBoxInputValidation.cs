/*
 * Filters each character typed into the sibling InputField. Whitespace becomes an underscore,
 * letters, digits and underscores pass unchanged, and anything else is rejected by returning the
 * null character. Awake combines this filter with any onValidateInput handler already set.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI.MessageBox;

[RequireComponent(typeof(InputField))]
public class MessageBoxInputValidation : MonoBehaviour
{
	private InputField _input;

	private Regex _regex;

	private void Awake()
	{
		_input = GetComponent<InputField>();
		InputField input = _input;
		input.onValidateInput = (InputField.OnValidateInput)Delegate.Combine(input.onValidateInput, new InputField.OnValidateInput(Validate));
		_regex = new Regex("^[\\p{L}\\p{N}_]*$");
	}

	private char Validate(string text, int charIndex, char addedChar)
	{
		if (string.IsNullOrWhiteSpace(addedChar.ToString()))
		{
			return '_';
		}
		if (_regex.IsMatch(addedChar.ToString()))
		{
			return addedChar;
		}
		return '\0';
	}
}
