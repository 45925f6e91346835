/*
 * Callback signature that takes only a System.EventArgs and no sender parameter.
 */
using System;

namespace AlfaDesign
{
	public delegate void ChangedEventHandler(System.EventArgs e);
}
