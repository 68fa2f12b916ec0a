/*
 * A property attribute that carries a channel filter and a name filter string. Each filter
 * defaults to empty when not given.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class SoundPrototypeAttribute: PropertyAttribute
{

	public readonly string channelFilter;
	public readonly string nameFilter;

	public SoundPrototypeAttribute()
	{
		this.channelFilter = String.Empty;
		this.nameFilter = String.Empty;
	}

	public SoundPrototypeAttribute( string channelFilter )
	{
		this.channelFilter = channelFilter;
		this.nameFilter = String.Empty;
	}

	public SoundPrototypeAttribute( string channelFilter, string nameFilter )
	{
		this.channelFilter = channelFilter;
		this.nameFilter = nameFilter;
	}

}
