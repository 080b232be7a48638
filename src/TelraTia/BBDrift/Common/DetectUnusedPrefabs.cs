/*
 * Editor tool run from the component's context menu that reports which configured entities no
 * segment uses. It loads every Segment asset under the Resources "Segments/" folder and marks an
 * entity as used when any segment's entity data carries the same ID. The names of the remaining
 * entities are written to a text file beside the Assets folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
	public class DetectUnusedPrefabs : MonoBehaviour
	{
		[SerializeField]
		private List<GameEntity> m_CheckEntities = new List<GameEntity>();

		[ContextMenu( "Go" )]
		public void Go()
		{
			Segment[] segmentList = Resources.LoadAll<Segment>("Segments/");

			List<GameEntity> remainingEntities = new List<GameEntity>( m_CheckEntities );

			List<GameEntity> validEntities = new List<GameEntity>();

			foreach( Segment segment in segmentList )
			{
				foreach( GameEntityData data in segment.m_GameEntities )
				{
					foreach( GameEntity entity in m_CheckEntities )
					{
						// string.Compare returns 0 only on an exact, case-sensitive match. The
						// Contains check keeps validEntities free of duplicates when several
						// segments reference the same entity.
						if( string.Compare( data.m_ID, entity.ID ) == 0 && !validEntities.Contains( entity ) )
						{
							validEntities.Add( entity );
						}
					}
				}
			}

			remainingEntities.RemoveAll( ( GameEntity ge ) =>
			{
				return validEntities.Contains( ge );
			});

			string remainingEntityNames = string.Empty;
			foreach (GameEntity item in remainingEntities)
			{
				// Each name is preceded by a newline, so the file starts with an empty line. If
				// every entity is used, the file is empty.
				remainingEntityNames += ( "\n" + item.name );	
			}

			// Removing "Assets" from the data path leaves the project folder, so the report lands
			// next to Assets rather than inside it.
			var projDir = Application.dataPath.Replace( "Assets", string.Empty );
            var filePath = Path.Combine( projDir, "uselessPrefabs.txt" );
            File.WriteAllText( filePath, remainingEntityNames );
		}
	}
}
