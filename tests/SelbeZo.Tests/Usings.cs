global using Microsoft.Maui.Controls;
global using Microsoft.Maui.Graphics;
