/*
 * Builds and holds two static lists: assemblies from the global assembly cache, and the public,
 * non-abstract Control subclasses found in them. Load finds the types AssemblyCache and
 * IAssemblyName in MyGAC.dll and calls AssemblyCache by reflection to enumerate cache entries. It
 * keeps the highest version per name and key token, loads each assembly and collects its
 * components while stepping the progress bar. AddAssembly loads one more file and appends its
 * components, and the getters return the lists themselves. AddAssembly and the getters depend on
 * Load having created the lists. Most failures are written to Trace and skipped.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;

namespace HostDotNETManager
{
	/// <summary>
	/// LoadAssemblies dient zur Aufnahme der Module und Assemblys in Listen und
	/// zum dynamischen Laden zur Laufzeit über Reflection.
	/// </summary>
	partial class LoadAssemblies
	{
		/// <summary>
		/// Both lists are null until Load creates them.
		/// </summary>
		private static ArrayList	arrayAssemblies;
		private static ArrayList	arrayComponents;
		/// <summary>
		/// Ruft den AssemblyName über Reflection von der AssemblyCache-Klasse ab.
		/// </summary>
		private static AssemblyName GetAssemblyName(Type typeAssemblyCache, object nameRef)
		{
			// Calls four public static AssemblyCache methods by name on one enumeration entry. Any
			// failure, such as a missing method or a failed cast, is traced and yields null, which
			// Load skips.
			try
			{
				AssemblyName name = new AssemblyName();
				name.Name		= (string) typeAssemblyCache.InvokeMember("GetName",
										BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod,
										null, null, new object[] {nameRef});
				name.Version	= (System.Version) typeAssemblyCache.InvokeMember("GetVersion",
										BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod,
										null, null, new object[] {nameRef});
				name.CultureInfo = (System.Globalization.CultureInfo)typeAssemblyCache.InvokeMember("GetCulture",
										BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod,
										null, null, new object[] {nameRef});
				name.SetPublicKeyToken((byte[])typeAssemblyCache.InvokeMember("GetPublicKeyToken",
										BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod,
										null, null, new object[] {nameRef}));
				return name;
			}
			catch (Exception e)
			{
				Trace.WriteLine(e.Message);
			}
			return null;
		}

		/// <summary>
		/// Lädt alle Assemblys aus dem globalen .NET-Cache.
		/// </summary>
		public static void Load(ProgressBar progressBar)
		{
			try
			{
				// The flag is set before any work, so a failure part way through is not retried
				// and later calls keep the partial lists.
				if (Module1.bLoaded == false)
				{
					Module1.bLoaded	= true;
					arrayAssemblies	= new ArrayList();
					arrayComponents	= new ArrayList();
					Type		typeAssemblyCache	= null;
					Type		typeIAssemblyName	= null;

					// GetPath()'s result is joined with the file name without adding a separator.
					Assembly	myGAC = Assembly.LoadFrom(GetPath() + "MyGAC.dll");
					Type[]		gacTypes = myGAC.GetTypes();
					// Assembly-Cache Klasse holen
					foreach (Type t in gacTypes)
					{
						if (t.Name.Equals("AssemblyCache"))
							typeAssemblyCache = t;
						if (t.Name.Equals("IAssemblyName"))
							typeIAssemblyName = t;
					}
					// If either type is missing, both lists stay empty.
					if (typeAssemblyCache != null && typeIAssemblyName != null)
					{
						// Enum des Caches erstellen (COM-Schnittstelle)
						object hEnum	= typeAssemblyCache.InvokeMember("CreateGACEnum",
							BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod,
										null, null, null);
						object[]	par	= new object[2];
						// Referenz des Enums an Parameter par[0] übergeben
						par[0] = hEnum;
						Hashtable hashAssemblyNames = new Hashtable();
						// GetNextAssembly writes the next entry into par[1] by reference, and a
						// return of the Int32 0 means success. Anything else, or an exception,
						// ends the enumeration; par[1] is cleared each pass so no old entry is
						// reused.
						while (true)
						{
							par[1] = null;
							try
							{
								// aktuelles Assembly holen
								object o = typeAssemblyCache.InvokeMember("GetNextAssembly",
									BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod,
									null, null, par);
								if (o == null || o.GetType() != typeof(System.Int32) || ((int)o) != 0)
									break;
							}
							catch (Exception e)
							{
								Trace.WriteLine(e.Message);
								break;
							}
							try
							{
								// AssemblyName holen
								AssemblyName name = GetAssemblyName(typeAssemblyCache, par[1]);
								if (name == null)
									continue;
								// alle .NET-System-Assemblys überspringen
								if (	name.Name.StartsWith("Microsoft.VisualStudio", true, null)	||
										name.Name.StartsWith("Microsoft.VSDesigner", true, null)	||
										name.Name.StartsWith("Microsoft.SqlServer", true, null)		||
										name.Name.StartsWith("mscorcfg", true, null)				||
										name.Name.StartsWith("System.Design", true, null))
									continue;
								// AssemblyName für die Liste namentlich erstellen und falls vorhanden den PublicKeyToken anhängen
								string strName = name.Name;
								// The key joins the token bytes in decimal: name "MyLib" with
								// token bytes 0xB7,0x7A gives "MyLib,183,122", while an entry
								// without a token is just "MyLib". The version is not in the key.
								if (name.GetPublicKeyToken() != null)
								{
									byte[] tok = name.GetPublicKeyToken();
									for (int i=0; i<tok.Length; i++)
									{
										strName += ",";
										strName += tok[i].ToString();
									}
								}
								// AssemblyVersion muss höher als vorhandene sein, sonst übergehen
								AssemblyName name2   = (AssemblyName)hashAssemblyNames[strName];
								// Keeps only the highest version per key; an equal or lower
								// version is ignored. For example, 1.0 seen before 2.0 ends with
								// 2.0 stored.
								if (name2 == null)
									hashAssemblyNames.Add(strName, name);
								else if (name2.Version < name.Version)
									hashAssemblyNames[strName] = name;
							}
							catch (Exception e)
							{
								Trace.WriteLine(e.Message);
							}
						}
						// Assemblys in Liste aufnehmen
						progressBar.Maximum = hashAssemblyNames.Count;
						foreach (AssemblyName assemblyName in hashAssemblyNames.Values)
						{
							try
							{
								// Assembly laden
								Assembly loadedAssembly = Assembly.Load(assemblyName);
								arrayAssemblies.Add(loadedAssembly);
								try
								{
									// Klassen aus der Assembly abfragen
									Type[] type = loadedAssembly.GetTypes();
									for (int i=0; i<type.Length; i++)
									{
										Type t = type[i];
										try
										{
											// zur Liste der Komponenten hinzufügen
											if (	t.IsAbstract == false &&
													t.IsPublic == true &&
													t.IsSubclassOf(typeof(System.Windows.Forms.Control)))
											{
												// System-Namespaces überspringen
												if (t.Namespace != null && (t.Namespace.StartsWith("Microsoft.VisualStudio", true, null)	||
													t.Namespace.StartsWith("Microsoft.VSDesigner", true, null)	||
													t.Namespace.StartsWith("Microsoft.Aspnet", true, null)		||
													t.Namespace.StartsWith("System.Design", true, null)))
													continue;

												// GetCustomAttributes(true) includes inherited
												// attributes. A ToolboxItemAttribute whose
												// ToolboxItemType is null drops the type.
												bool bToolboxItem = true;
												Image imgToolbox = null;
												Object[] attributes	= t.GetCustomAttributes(true);
												if (attributes != null)
												{
													for (int j=0; j<attributes.Length; j++)
													{
														if (attributes[j] is System.ComponentModel.ToolboxItemAttribute)
														{
															if (((System.ComponentModel.ToolboxItemAttribute)attributes[j]).ToolboxItemType == null)
															{
																bToolboxItem = false;
															}
														}
														if (attributes[j] is System.Drawing.ToolboxBitmapAttribute)
														{
															imgToolbox = ((ToolboxBitmapAttribute)attributes[j]).GetImage(t);
														}
													}
													if (bToolboxItem == false)
													{
														continue;
													}
												}
												// Falls back to a bitmap resource matching the type;
												// the result may still be null, and the form then
												// uses image index 0.
												if (imgToolbox == null)
												{
													imgToolbox = System.Drawing.ToolboxBitmapAttribute.GetImageFromResource(t, null, false);
												}
												// Stores the name taken from the cache enumeration,
												// not loadedAssembly.GetName().
												arrayComponents.Add(new MyComponent(assemblyName, t.Name, t.Namespace, loadedAssembly.GlobalAssemblyCache, imgToolbox));
											}
										}
										catch (Exception e)
										{
											Trace.WriteLine(e.Message);
										}
									}
								}
								catch (Exception e)
								{
									Trace.WriteLine(e.Message);
								}
							}
							catch (Exception e)
							{
								Trace.WriteLine(e.Message);
							}
							progressBar.PerformStep();
							progressBar.Update();
						}
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// Returns the components newly found in one file. It returns an empty list if an already
		/// listed assembly has the same CodeBase, and null with errorMessage set if loading or
		/// GetTypes throws. New components join arrayComponents only after the whole scan, so a
		/// failure leaves the shared list unchanged. Unlike Load, no namespace is skipped.
		/// </summary>
		public static ArrayList AddAssembly(System.String assemblyName, ref System.String errorMessage)
		{
			ArrayList newComponents = new ArrayList();
			Assembly loadedAssembly = null;
			System.Reflection.AssemblyName  assemblyNameInfo = null;
			try
			{
				// Assembly laden
				loadedAssembly = Assembly.LoadFrom(assemblyName);
				assemblyNameInfo = loadedAssembly.GetName();
				for (int i=0;i<arrayAssemblies.Count;i++)
				{
					Assembly assembly = (Assembly)arrayAssemblies[i];
					if (	assembly.CodeBase	!= null &&
							loadedAssembly.CodeBase != null &&
						    assembly.CodeBase	== loadedAssembly.CodeBase)
					{
						return newComponents;
					}
				}
				arrayAssemblies.Add(loadedAssembly);
				// Klassen aus der Assembly abfragen
				Type[] type = loadedAssembly.GetTypes();
				for (int i=0; i<type.Length; i++)
				{
					Type t = type[i];
					try
					{
						// zur Liste der Komponenten hinzufügen
						if (	t.IsAbstract == false &&
								t.IsPublic == true &&
								t.IsSubclassOf(typeof(System.Windows.Forms.Control)))
						{
							bool bToolboxItem = true;
							Image imgToolbox = null;
							Object[] attributes	= t.GetCustomAttributes(true);
							if (attributes != null)
							{
								for (int j=0; j<attributes.Length; j++)
								{
									if (attributes[j] is System.ComponentModel.ToolboxItemAttribute)
									{
										if (((System.ComponentModel.ToolboxItemAttribute)attributes[j]).ToolboxItemType == null)
										{
											bToolboxItem = false;
										}
									}
									if (attributes[j] is System.Drawing.ToolboxBitmapAttribute)
									{
										imgToolbox = ((ToolboxBitmapAttribute)attributes[j]).GetImage(t);
									}
								}
								if (bToolboxItem == false)
								{
									continue;
								}
							}
							if (imgToolbox == null)
							{
								imgToolbox = System.Drawing.ToolboxBitmapAttribute.GetImageFromResource(t, null, false);
							}
							// Uses the file's own AssemblyName from GetName().
							newComponents.Add(new MyComponent(assemblyNameInfo, t.Name, t.Namespace, loadedAssembly.GlobalAssemblyCache, imgToolbox));
						}
					}
					catch (Exception e)
					{
						Trace.WriteLine(e.Message);
					}
				}
			}
			catch (Exception e)
			{
				errorMessage = e.Message;
				Trace.WriteLine(e.Message);
				return null;
			}
			for (int i=0;i<newComponents.Count;i++)
				arrayComponents.Add(newComponents[i]);
			return newComponents;
		}

		/// <summary>
		/// Gibt die im aktuellen Projekt geladenen assemblys als ArrayList zurück.
		/// </summary>
		public static ArrayList GetAssemblies()
		{
			// Returns the shared list itself, so callers see components that are added later.
			return arrayAssemblies;
		}

		/// <summary>
		/// Gibt die im aktuellen Projekt geladenen Komponenten als ArrayList zurück.
		/// </summary>
		public static ArrayList GetComponents()
		{
			return arrayComponents;
		}
	}
}
