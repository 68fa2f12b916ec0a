/*
 * Attribute storing one symbol string given at construction, kept in a public writable field.
 */
using System;

public class SymbolAttribute : Attribute {
	public string				symbol;

	public SymbolAttribute(string symbol) {
		this.symbol	= symbol;
	}
}
