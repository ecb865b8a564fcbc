using System;
using EVENTS;
using UnityEngine;

namespace IXNOTOR
{
	// !!  CData must be monobehaviour 
	// !! If need a monobehaviour field generic 
	// Class CData generic , pour les datas
	public class CDataMono : MonoBehaviour {
		
		public CDataMono() {
			
		}

		/// <summary>
		/// Same copy as CData.Init, but property assignments that throw are swallowed, so read-only
		/// or mismatched properties are skipped silently.
		/// </summary>
		public T Init<TP,T>(TP classdata) {
			
			System.Type typeToInit  = classdata.GetType();
			
			
			System.Type currentType  = this.GetType();
			
			// loop fields
			
			foreach (System.Reflection.FieldInfo sourceField in typeToInit.GetFields()) {
				
				System.Reflection.FieldInfo targetField = currentType.GetField(sourceField.Name);
				
				if (targetField == null)
					continue;
				
				// Set Value
				targetField.SetValue(this,sourceField.GetValue(classdata));
			}
			
			
			
			// loop property
			
			foreach (System.Reflection.PropertyInfo sourceProperty in typeToInit.GetProperties()) {
				
				System.Reflection.PropertyInfo targetProperty = currentType.GetProperty(sourceProperty.Name);

				if (targetProperty == null)
					continue;

				// Set Value
				try { 
				targetProperty.SetValue(this,sourceProperty.GetValue(classdata,null),null);
				} catch {
					// Invalid argument
				
				}
			}

			return (T) Convert.ChangeType(this,typeof(T));
		}

		/// <summary>
		/// The two-type Init with T the object's own type, for callers that do not use the result.
		/// </summary>
		public void Init<TP>(TP classdata) {
			new Func<TP,CDataMono>(Init<TP,CDataMono>).Method.GetGenericMethodDefinition().MakeGenericMethod(typeof(TP), GetType()).Invoke(this, new object[] { classdata });
		}
	
		
		/// <summary>
		/// Binds the data for dfPanel (must have bind object with "Bind_" + Fieldname 
		/// </summary>
		/// <param name="classdata">Classdata.</param>
		/// <typeparam name="TP">The 1st type parameter.</typeparam>
		public static void BindData<TP>(TP classdata,ref dfPanel panel) {
			BindData<TP>(classdata,ref panel,"Bind_");
		}
		
		/// <summary>
		/// Null fields become empty text; a null property throws at ToString.
		/// </summary>
		public static void BindData<TP>(TP classdata,ref dfPanel panel, string prefix) {
			
			dfLabel dfl;
			
			System.Type type = classdata.GetType();
			
			// Set Member field
			foreach (System.Reflection.FieldInfo field in type.GetFields()) {
				
				dfl = panel.Find<dfLabel>(prefix+field.Name);
				if (dfl!=null)
				{
					if(field.GetValue(classdata)!=null)
						dfl.Text = field.GetValue(classdata).ToString();
					else 
						dfl.Text = string.Empty;
					
				}
			
			}
			
			// Set Member property
			foreach (System.Reflection.PropertyInfo info  in type.GetProperties()) {
				
				dfl = panel.Find<dfLabel>(prefix+info.Name);
				if (dfl!=null)
					dfl.Text = info.GetValue(classdata,null).ToString();
				
			}
		}
		
		
		/// <summary>
		/// Binds the data for edit for dfPanel (must have bind object with "BindEdit_" + Fieldname 
		/// </summary>
		/// <param name="classdata">Classdata.</param>
		/// <typeparam name="TP">The 1st type parameter.</typeparam>
		public static void BindEditData<TP>(TP classdata,ref dfPanel panel) {
			BindEditData<TP>(classdata,ref panel,"BindEdit_");
		}
		
		/// <summary>
		/// A null field gives empty text; a null property throws at ToString.
		/// </summary>
		public static void BindEditData<TP>(TP classdata,ref dfPanel panel, string prefix) {
			
			
			dfTextbox dfl;
			
			System.Type type = classdata.GetType();
			
			// Set Member field
			foreach (System.Reflection.FieldInfo field in type.GetFields()) {
				
				dfl = panel.Find<dfTextbox>(prefix+field.Name);
				if (dfl!=null)
					dfl.Text = field.GetValue(classdata) == null ? string.Empty : field.GetValue(classdata).ToString();
			}
			
			// Set Member property
			foreach (System.Reflection.PropertyInfo info  in type.GetProperties()) {
				dfl = panel.Find<dfTextbox>(prefix+info.Name);
				if (dfl!=null)
					dfl.Text = info.GetValue(classdata,null).ToString();
				
			}
		}
		
		
		
	
	}
}
